/*
 * Pairs an accounting document with its dimension keys and descriptions.
 */
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using System.Collections.Generic;

namespace DRAROTRO.PelteTix.AccountIntegrator.Entities
{
    internal class Data
    {
        public AccountDocument accountDocument { get; internal set; }
        public List<DimensionSet> DimensionSet { get; internal set; }
    }

    internal class DimensionSet
    {
        public string Key { get; set; }
        public string KeyDescription { get; set; }

        /// <summary>
        /// Example: key "CC" with a null description gives "CC - ", because Format writes null as
        /// empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", Key, KeyDescription);
        }
    }
}
