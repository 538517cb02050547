using System;
using System.IO;
using System.Linq;

// Tests run one at a time: they share environment variables, and Windows Forms under Mono does not
// bear message loops on several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh copy of the test ERP installation (Data/ErpV10), named by PERCURSOSGE100 as a real
    /// install does.
    /// </summary>
    public sealed class ErpInstallation : IDisposable
    {
        public ErpInstallation()
        {
            Folder = Path.Combine(Path.GetTempPath(), "erp-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ErpV10"), "*", SearchOption.AllDirectories))
            {
                var target = Folder + file.Substring(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ErpV10").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Environment.SetEnvironmentVariable("PERCURSOSGE100", Folder);
            Environment.SetEnvironmentVariable("PERCURSOSGP100", null);
            Drarotro.Platform.Runtime.RuntimeConfiguration.ConfigurationFolder = null;
        }

        public string Folder { get; }

        public string CompanyFile(string company) => File.ReadAllText(Path.Combine(Folder, "DEFAULT", company + ".xml"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PERCURSOSGE100", null);
            Directory.Delete(Folder, true);
        }
    }
}
