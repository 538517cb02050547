namespace DRAROTRO.PelteTix.AccountIntegrator.Properties {

    /// <summary>
    /// The PelteTix service addresses (application settings, see App.config) and the signed-in
    /// token kept between runs (user setting).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Synchronized wraps the one shared instance so it can be used from more than one thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// User scope keeps the token per Windows user; ApplicationSettingsBase writes it back only
        /// when Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.TokenResponse Token {
            get {
                return ((global::DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.TokenResponse)(this["Token"]));
            }
            set {
                this["Token"] = value;
            }
        }

        /// <summary>
        /// Application scope makes this read-only at run time; the default applies when App.config
        /// sets no value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/")]
        public string IdentityServerBaseAddress {
            get {
                return ((string)(this["IdentityServerBaseAddress"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/")]
        public string ProductBaseAddress {
            get {
                return ((string)(this["ProductBaseAddress"]));
            }
        }
    }
}
