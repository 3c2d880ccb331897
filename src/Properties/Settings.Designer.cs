namespace Galrotro.Properties
{
    /// <summary>
    /// The user's settings, saved per user by ApplicationSettingsBase. UserLang is the chosen
    /// language, "en" or "el".
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        public string UserLang
        {
            get
            {
                return ((string)(this["UserLang"]));
            }
            set
            {
                this["UserLang"] = value;
            }
        }
    }
}
