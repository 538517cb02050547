/*
 * Locates DRAROTRO installations on this machine. Registry paths sit under HKLM, or under
 * Wow6432Node on 64-bit systems, and are built from a GetProduct prefix and a version number.
 * Instance and install-path lookups walk down from those keys. Version 900 install paths are a
 * fixed folder, and version 101 instances come from the platform's runtime configuration, found
 * through environment variables. The only shared state is the AssemblyResolve handler kept between
 * DrarotroInstancesV1010 calls, and the caller disposes any RegistryKey returned.
 */
using Microsoft.Win32;
using Drarotro.Platform.Runtime;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Drarotro.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Holds the last registered handler so the next DrarotroInstancesV1010 call can remove it
        /// before adding a new one.
        /// </summary>
        private static ResolveEventHandler instancesResolveHandler;

        /// <summary>
        /// Registry.GetValue gives defaultValue when the key exists without the value, but null
        /// when the key is missing. The cast then yields null for a reference type and throws for a
        /// value type.
        /// </summary>
        public static T GetValue<T>(string registryKeyPath, string value, T defaultValue = default)
        {
            return (T)Registry.GetValue(registryKeyPath, value, defaultValue);
        }

        public static RegistryKey DrarotroBaseKey()
        {
            RegistryKey hklm = Registry.LocalMachine;
            string keyName = string.Empty;
            // On a 64-bit OS the 32-bit registry view is addressed explicitly through Wow6432Node;
            // OpenSubKey gives null when the key is absent.
            if (Environment.Is64BitOperatingSystem)
            {
                keyName = @"SOFTWARE\Wow6432Node\DRAROTRO\";
            }
            else
            {
                keyName = @"SOFTWARE\DRAROTRO\";
            }

            return hklm.OpenSubKey(keyName);
        }

        /// <summary>
        /// Builds the key from the product prefix and version, e.g. Profissional with 900 gives
        /// DRAROTRO\SGP900. Returns null if that edition and version are not installed.
        /// </summary>
        public static RegistryKey DrarotroKey(int ErpVersion, Enums.LinhaProdutos linha = Enums.LinhaProdutos.lpProfissional)
        {
            RegistryKey hklm = Registry.LocalMachine;
            string keyName = string.Empty;
            string product = string.Empty;

            product = GetProduct(linha);

            if (Environment.Is64BitOperatingSystem)
            {
                keyName = @"SOFTWARE\Wow6432Node\DRAROTRO\{0}{1}\";
            }
            else
            {
                keyName = @"SOFTWARE\DRAROTRO\{0}{1}\";
            }

            return hklm.OpenSubKey(string.Format(keyName, product, ErpVersion));
        }

        /// <summary>
        /// Chaining on DrarotroKey throws NullReferenceException when the product key is missing;
        /// with an empty instance the product key itself is opened.
        /// </summary>
        public static RegistryKey DrarotroInstanceKey(int ErpVersion, Enums.LinhaProdutos linha = Enums.LinhaProdutos.lpProfissional, string instancia = "DEFAULT")
        {
            using RegistryKey productKey = DrarotroKey(ErpVersion, linha);
            return productKey.OpenSubKey($"{instancia}\\");
        }

        public static string GetEngineInstallPath(int erpVersion, Enums.LinhaProdutos linha = Enums.LinhaProdutos.lpProfissional, string instancia = "DEFAULT")
        {
            // Version 900 skips the registry, e.g. on a 64-bit OS the result is Program Files
            // (x86)\DRAROTRO\SG900 whatever the line and instance.
            if (erpVersion == 900)
            {
                return Path.Combine(Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles), "DRAROTRO", "SG900");
            }

            using RegistryKey regKeyErpInstance = DrarotroInstanceKey(erpVersion, linha, instancia);
            using RegistryKey regKeyErpInstanceModuleAdm = regKeyErpInstance.OpenSubKey("ADM");
            // Other versions read PERCURSOAPL from the instance's ADM subkey; a missing instance
            // key, ADM subkey or value ends in NullReferenceException.
            return regKeyErpInstanceModuleAdm.GetValue("PERCURSOAPL").ToString();
        }

        /// <summary>
        /// Builds the ADM key path only for versions 900 and 100 of the Empresarial and
        /// Profissional lines, e.g. 100, Profissional, DEFAULT on 64-bit gives
        /// SOFTWARE\Wow6432Node\DRAROTRO\SGP100\DEFAULT\ADM\. Any other combination gives an empty
        /// string.
        /// </summary>
        private static string GetRegistryKey(int version, Enums.LinhaProdutos platformType, string instance)
        {
            string keyName = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                keyName = @"SOFTWARE\Wow6432Node\DRAROTRO\";
            }
            else
            {
                keyName = @"SOFTWARE\DRAROTRO\";
            }

            if (version == 900)
            {
                switch (platformType)
                {
                    case Enums.LinhaProdutos.lpEmpresarial:
                        return keyName + "SGE900\\" + instance + "\\ADM\\";
                    case Enums.LinhaProdutos.lpProfissional:
                        return keyName + "SGP900\\" + instance + "\\ADM\\";
                }
            }
            else if (version == 100)
            {
                switch (platformType)
                {
                    case Enums.LinhaProdutos.lpEmpresarial:
                        return keyName + "SGE100\\" + instance + "\\ADM\\";
                    case Enums.LinhaProdutos.lpProfissional:
                        return keyName + "SGP100\\" + instance + "\\ADM\\";
                }
            }

            return string.Empty;
        }

        public static string GetProduct(Enums.LinhaProdutos linha)
        {
            // A line without a case leaves the prefix empty, so DrarotroKey then opens a key named
            // by the version number alone.
            string product = string.Empty;
            switch (linha)
            {
                case Enums.LinhaProdutos.lpEmpresarial:
                    {
                        product = "SGE";
                        break;
                    }

                case Enums.LinhaProdutos.lpProfissional:
                    {
                        product = "SGP";
                        break;
                    }

                case Enums.LinhaProdutos.lpStarter:
                    {
                        product = "SGS";
                        break;
                    }

                case Enums.LinhaProdutos.lpEasy:
                    {
                        product = "SGEZ";
                        break;
                    }

                case Enums.LinhaProdutos.lpExpress:
                    {
                        product = "SGEX";
                        break;
                    }

                // The Public line shares the SGE prefix with Empresarial; DrarotroInstances tells
                // them apart by TipoAmbiente.
                case Enums.LinhaProdutos.lpPublic:
                    {
                        product = "SGE";
                        break;
                    }
            }

            return product;
        }

        /// <summary>
        /// Returns the product key's subkey names, or null when the key is missing, when the line
        /// does not fit TipoAmbiente, or when any exception occurs.
        /// </summary>
        public static string[] DrarotroInstances(int erpVersion, Enums.LinhaProdutos linha = Enums.LinhaProdutos.lpProfissional)
        {
            try
            {
                using RegistryKey vKeyInstalacao = DrarotroKey(erpVersion, linha);

                if (vKeyInstalacao == null)
                {
                    return null;
                }

                // Check TipoAmbiente
                using RegistryKey vKeyADMDefault = vKeyInstalacao.OpenSubKey(@"Default\ADM");
                if (vKeyADMDefault != null)
                {
                    // TipoAmbiente stays 0 when the value is absent, since Convert.ToInt32 of null
                    // is 0, or when the value cannot be converted.
                    int vTipoAmbiente = 0;
                    try
                    {
                        vTipoAmbiente = Convert.ToInt32(vKeyADMDefault.GetValue("TipoAmbiente"));
                    }
                    catch
                    {
                        ;
                    }

                    // Public needs a TipoAmbiente of at least 1 and every other line at most 1,
                    // e.g. 2 accepts Public and rejects Profissional; without a Default\ADM key no
                    // check is made.
                    if (linha == Enums.LinhaProdutos.lpPublic)
                    {
                        if (vTipoAmbiente < 1)
                        {
                            return null;
                        }
                    }
                    else if (vTipoAmbiente > 1)
                    {
                        return null;
                    }
                }

                return vKeyInstalacao.GetSubKeyNames();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads version 101 instances from the runtime configuration, after making its assemblies
        /// loadable from the line's install folder. Lines other than Empresarial and Profissional
        /// have no path and give null.
        /// </summary>
        public static string[] DrarotroInstancesV1010(Enums.LinhaProdutos linha)
        {
            var installPath = GetPath(linha);
            if (string.IsNullOrWhiteSpace(installPath))
            {
                return null;
            }

            // The handler of an earlier call is replaced, so only one probes the folder.
            AppDomain.CurrentDomain.AssemblyResolve -= instancesResolveHandler;
            // Resolves a failed load by simple name, e.g. a request for Drarotro.Platform.Runtime
            // probes installPath\Drarotro.Platform.Runtime.dll. Returning null leaves the failure
            // to the runtime, and the handler stays registered after this method returns.
            instancesResolveHandler = (sender, args) =>
            {
                var name = new AssemblyName(args.Name);
                var packagePath = Path.Combine(installPath, name.Name + ".dll");
                System.Diagnostics.Trace.TraceInformation($"Attempting to load {name} from  {installPath}...");
                if (File.Exists(packagePath))
                {
                    return System.Reflection.Assembly.LoadFrom(packagePath);
                }

                System.Diagnostics.Trace.TraceWarning($"Could not find assembly {name}.");

                return null;
            };
            AppDomain.CurrentDomain.AssemblyResolve += instancesResolveHandler;
            // The runtime configuration types are used only inside a separate method, so they load
            // when that method is compiled, after the handler is in place.
            return DrarotroInstancesV1010FromRuntime(linha);
        }

        private static string[] DrarotroInstancesV1010FromRuntime(Enums.LinhaProdutos linha)
        {
            // Profissional maps to the ProEmp platform and Empresarial to OrgEmp; the result is
            // each instance's Name.
            if (linha == Enums.LinhaProdutos.lpProfissional)
                return RuntimeConfiguration.Platform(RuntimeConfiguration.EnumPlatformType.ProEmp).Instances.Select(l => l.Name).ToArray();
            else if (linha == Enums.LinhaProdutos.lpEmpresarial)
                return RuntimeConfiguration.Platform(RuntimeConfiguration.EnumPlatformType.OrgEmp).Instances.Select(l => l.Name).ToArray();
            return null;
        }

        /// <summary>
        /// Sets the static ConfigurationFolder, which later RuntimeConfiguration calls in the
        /// process also use, then writes the DEFAULT instance's ADM module details to the console.
        /// </summary>
        private static void AcessRuntimeConfig(string percursoDRAROTRO, RuntimeConfiguration.EnumPlatformType platformType)
        {
            // Specifies the config file folder.
            RuntimeConfiguration.ConfigurationFolder = percursoDRAROTRO;

            // Reads module configuration
            Drarotro.Platform.Runtime.Module Adm = RuntimeConfiguration.Platform(platformType).Instance("DEFAULT").Module("ADM");

            Console.WriteLine(Adm.Abbreviation);
            Console.WriteLine(Adm.DataPath);
            Console.WriteLine(Adm.ApplicationPath);
            Console.WriteLine(Adm.LoginPath);
        }

        /// <summary>
        /// Empresarial wins when both variables are set, but its path must also be an existing
        /// folder, while the Profissional path only has to be non-blank; null when neither applies.
        /// </summary>
        private static RuntimeConfiguration.EnumPlatformType? GetPlatformType()
        {
            var installPath = Environment.GetEnvironmentVariable("PERCURSOSGE100");
            if (!string.IsNullOrWhiteSpace(installPath) && Directory.Exists(installPath))
            {
                return RuntimeConfiguration.EnumPlatformType.OrgEmp;
            }

            installPath = Environment.GetEnvironmentVariable("PERCURSOSGP100");
            if (!string.IsNullOrWhiteSpace(installPath))
            {
                return RuntimeConfiguration.EnumPlatformType.ProEmp;
            }

            return null;
        }

        private static string GetPath(Enums.LinhaProdutos platformType)
        {
            // Only Empresarial and Profissional have a version 101 path variable.
            switch (platformType)
            {
                case Enums.LinhaProdutos.lpEmpresarial:
                    return Environment.GetEnvironmentVariable("PERCURSOSGE100");
                case Enums.LinhaProdutos.lpProfissional:
                    return Environment.GetEnvironmentVariable("PERCURSOSGP100");
            }

            return null;
        }
    }
}
