/*
 * Declares the COM contract for a license object with a last validation date and a worker start,
 * plus its IDispatch-based event interface.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100
{
    [ComVisible(true)]
    [Guid(Guids.ILicense)]
    public interface ILicense
    {
        System.DateTime LastValidationDate { get; }
        void StartWorker();
    }

    [ComVisible(true)]
    [Guid(Guids.ILicenseEvents)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILicenseEvents
    {
        void ExecuteLicenseValidation(object sender);
    }
}
