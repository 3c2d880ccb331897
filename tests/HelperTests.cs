/*
 * Round-trip checks for GZipHelper and a check that LogHelper appends to the log file next to the
 * assembly.
 */
using System;
using System.IO;
using Xunit;

namespace Galrotro.Tests
{
    public class HelperTests
    {
        [Fact]
        public void GZipGivesBackNonAsciiTextAndEmptyForEmptyInput()
        {
            string text = "Ταχύτητα λήψης: 12.5 Mbps ✓";
            // Greek letters and a check mark pass through only if the text encoding keeps
            // non-ASCII characters.
            Assert.Equal(text, GZipHelper.UnZip(GZipHelper.Zip(text)));
            Assert.Equal("", GZipHelper.Zip(""));
            Assert.Equal("", GZipHelper.UnZip(null));
        }

        [Fact]
        public void LogMessageAppendsItsLineToTheLogBesideTheAssembly()
        {
            string message = "log test " + Guid.NewGuid();
            LogHelper.LogMessage(message);
            string path = Path.Combine(Path.GetDirectoryName(typeof(LogHelper).Assembly.Location), "Galrotro.log");
            // FileShare.ReadWrite lets this reader open the file even if the logger still has it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The line ends with the message and a newline, after a prefix that ends in a
                // colon.
                Assert.EndsWith(":" + message + Environment.NewLine, reader.ReadToEnd());
            }
        }
    }
}
