// Stand-in for the ERP V10 runtime configuration (Drarotro.Platform.Runtime): an installation
// folder holds one folder per instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drarotro.Platform.Runtime
{
    public static class RuntimeConfiguration
    {
        public enum EnumPlatformType
        {
            OrgEmp = 0,
            ProEmp = 1,
            Business = OrgEmp,
            Professional = ProEmp
        }

        /// <summary>
        /// The installation folder; when not set, the one the platform's PERCURSOSGE100 or
        /// PERCURSOSGP100 variable names.
        /// </summary>
        public static string ConfigurationFolder { get; set; }

        public static Platform Platform(EnumPlatformType platformType)
        {
            var folder = ConfigurationFolder ?? Environment.GetEnvironmentVariable(platformType == EnumPlatformType.OrgEmp ? "PERCURSOSGE100" : "PERCURSOSGP100");
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException($"No installation folder for platform {platformType}.");
            }
            return new Platform(folder);
        }
    }

    public class Platform
    {
        private readonly string folder;

        internal Platform(string folder)
        {
            this.folder = folder;
        }

        public IEnumerable<Instance> Instances => Directory.GetDirectories(folder).OrderBy(d => d).Select(d => new Instance(folder, Path.GetFileName(d)));

        public Instance Instance(string name)
        {
            var instance = Instances.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            return instance ?? throw new DirectoryNotFoundException($"Instance {name} not found.");
        }
    }

    public class Instance
    {
        private readonly string installFolder;

        internal Instance(string installFolder, string name)
        {
            this.installFolder = installFolder;
            Name = name;
        }

        public string Name { get; }

        public Module Module(string name)
        {
            var dataPath = Path.Combine(installFolder, Name);
            return new Module { Abbreviation = name, DataPath = dataPath, ApplicationPath = installFolder, LoginPath = dataPath };
        }
    }

    public class Module
    {
        public string Abbreviation { get; set; }

        public string DataPath { get; set; }

        public string ApplicationPath { get; set; }

        public string LoginPath { get; set; }
    }
}
