using System.Runtime.InteropServices;

[ComVisible(true), Guid("37CDD911-B2F7-469C-9D0F-BEDCFBD35E8C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ILicense
{
    /// <summary>
    /// Time of the last run of the validation handlers, in local time.
    /// </summary>
    System.DateTime LastValidationDate { get; }
    void StartWorker();
}
