namespace Drarotro.Platform.CoreServices100.Properties {

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Drarotro.Platform.CoreServices100.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string RES_FileNotFound {
            get { return ResourceManager.GetString("RES_FileNotFound", Culture); }
        }

        internal static string RES_FolderNotFound {
            get { return ResourceManager.GetString("RES_FolderNotFound", Culture); }
        }
    }
}
