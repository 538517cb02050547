/*
 * Creates objects by name through Support.CreateObject and traces each attempt to the log file.
 * When PublicSector is set it first tries a PS-suffixed library name, then falls back to the plain
 * name.
 */
using System;
using UpgradeHelpers.SupportHelper;

namespace Drarotro.Platform.CoreServices100
{
    public class BusinessObjectFactory : IDisposable
    {
        public bool PublicSector { get; set; }

        public T GetBusinessObject<T>(string dllName, string dllNameSpace)
        {
            Helpers.StdLoggingHandler.FileTrace($"..IN\\Creating [{dllName}.{dllNameSpace}]");

            object res = null;

            // For dllName "Sales" and dllNameSpace "Order", this tries "SalesPS.Order" first and
            // then "Sales.Order" if that yields null.
            if (PublicSector)
                res = Support.CreateObject($"{dllName}PS.{ dllNameSpace}");

            if (res == null)
                res = Support.CreateObject($"{dllName}.{dllNameSpace}");

            if (res == null)
                Helpers.StdLoggingHandler.FileTrace($"..IN\\Not Created [{dllName}.{dllNameSpace}]");
            else
            {
                Helpers.StdLoggingHandler.FileTrace($"..IN\\Created [{dllName}.{dllNameSpace}]");

            }

            // When both attempts fail, null is cast to T.
            return (T)res;
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only records that disposal happened; the factory holds nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
