/*
 * Application settings accessor that exposes one application-scoped web service URL through a
 * single shared, synchronized instance. The ERPUsers proxy reads this value in its constructor as
 * its default Url.
 */
using System.Runtime.CompilerServices;

namespace Drarotro.Platform.CoreServices100.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.6.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Synchronized wraps the instance so settings access is serialized across threads. Every
        /// caller goes through Default and so shares this one object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor-services.example/UserServices/ERPUsers.asmx")]
        public string Drarotro_Platform_CoreServices100_ERPUsers_ERPUsers {
            get {
                return ((string)(this["Drarotro_Platform_CoreServices100_ERPUsers_ERPUsers"]));
            }
        }

        public Settings() {
        }
    }
}
