/*
 * Lists the available products, instances and install folders. Products come from EngineBase
 * subclasses found by reflection. Instances come from the registry, or from the runtime
 * configuration for version 101. Install folders are looked up through RegistryHelper.
 */
using Drarotro.Engines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Drarotro.Helpers
{
    public class ProductHelper
    {
        /// <summary>
        /// Lazily scans this assembly for direct or indirect EngineBase subclasses and yields every
        /// DtoProduct from each one's public static GetSupportedProducts. A type without that
        /// method, or whose result is not an IEnumerable&lt;DtoProduct&gt;, adds nothing.
        /// </summary>
        public static IEnumerable<DtoProduct> GetProducts()
        {
            var engineTypes = Assembly.GetExecutingAssembly().GetTypes();

            foreach (var item in engineTypes)
            {
                if (item.IsSubclassOf(typeof(EngineBase)))
                {
                    var method = item.GetMethod("GetSupportedProducts", BindingFlags.Static | BindingFlags.Public);
                    if (method != null)
                    {
                        var erpInstallations = method.Invoke(null, null) as IEnumerable<DtoProduct>;
                        if (erpInstallations != null)
                        {
                            foreach (var product in erpInstallations)
                                yield return product;
                        }
                    }
                }
            }
        }

        public static List<string> GetInstances(int versao, Enums.LinhaProdutos linha)
        {
            // Gives an empty list when no install path or runtime mapping exists for the line.
            if (versao == 101)
            {
                return (RegistryHelper.DrarotroInstancesV1010(linha) ?? new string[0])
                    .ToList();
            }
            // The product key's subkeys are the instances; names containing SETUP in any case
            // are dropped.
            using var productKey = RegistryHelper.DrarotroKey(versao, linha);
            // A missing product key leaves productKey null, so this call throws
            // NullReferenceException; otherwise, e.g. subkeys DEFAULT and Setup give just DEFAULT.
            return productKey.GetSubKeyNames()
                .Where(s => !s.ToUpper().Contains("SETUP"))
                .ToList();
        }

        public static string GetErpInstallFolder(int version, Enums.LinhaProdutos platformType, string instance)
        {
            // Version 900 gives a fixed folder; other versions read the path from the instance's
            // ADM registry key.
            return RegistryHelper.GetEngineInstallPath(version, platformType, instance);
        }
    }
}
