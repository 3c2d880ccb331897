/*
 * Checks that each named text resolves through the ResourceManager for both the "en" and "el"
 * cultures, that neither is empty and that the two differ.
 */
using System.Globalization;
using Xunit;

namespace Galrotro.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EveryCheckTextResolvesInEnglishAndGreek()
        {
            string[] names =
            {
                "PreTestCheckErrorHeader", "TestVerificationErrorHeader", "CHECK_ActiveConnection",
                "CHECK_ActiveConnectionWifi", "CHECK_TokenNotFound", "CHECK_TokenExpired", "CHECK_Error",
                "CHECK_Process", "CHECK_CPU", "CHECK_RAM", "CHECK_Download", "CHECK_Upload",
                "CHECK_Server", "CHECK_ServerOverloaded"
            };
            foreach (string name in names)
            {
                // As MainWindow.GetLocalizedString looks them up.
                string en = Properties.Resources.ResourceManager.GetString(name, new CultureInfo("en"));
                string el = Properties.Resources.ResourceManager.GetString(name, new CultureInfo("el"));
                Assert.False(string.IsNullOrEmpty(en), name);
                Assert.False(string.IsNullOrEmpty(el), name);
                // ResourceManager falls back to the neutral resources when a culture lacks a name,
                // so equal texts show that the Greek entry is missing.
                Assert.NotEqual(en, el);
            }
            // The Greek expired-token text must contain the bracketed login address.
            Assert.Contains("[https://www.portal.example/login/]", Properties.Resources.ResourceManager.GetString("CHECK_TokenExpired", new CultureInfo("el")));
        }
    }
}
