/*
 * Raises ExecuteLicenseValidation once a minute on a background task and records when the handlers
 * last ran. StartWorker creates the cancellation source and starts the loop. The finalizer cancels
 * the source, which wakes the wait and ends the loop. The class is exposed to COM, with its events
 * described by ILicenseEvents.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Drarotro.Platform.CoreServices100
{
    [Guid("23485A2C-1640-4F79-BC5A-2848ECE7524E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ILicenseEvents))]
    [ComVisible(true)]
    public class License : ILicense
    {
        #region Private Fields

        private CancellationTokenSource licenseCheckCTS;

        #endregion Private Fields

        #region Public Properties

        public DateTime LastValidationDate { get; internal set; }

        #endregion Public Properties

        #region Public Methods

        public void StartWorker()
        {
            licenseCheckCTS = new CancellationTokenSource();
            CancellationToken token = licenseCheckCTS.Token;
            // LongRunning asks for a dedicated thread, since the loop spends most of its life
            // blocked.
            Task.Factory.StartNew(() => TriggerLicenseCheck(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The first check runs at once, then once a minute. WaitOne returns true as soon as the
        /// token is cancelled, ending the loop, and false after a full minute. With no handler
        /// attached, nothing runs and LastValidationDate is not updated. An exception from a
        /// handler ends the task.
        /// </summary>
        private void TriggerLicenseCheck(CancellationToken ct)
        {
            bool check = false;

            while (!check)
            {
                int interval = 1000 * 60; // 1 minute

                if (ExecuteLicenseValidation != null)
                {
                    ExecuteLicenseValidation.Invoke(this);
                    LastValidationDate = DateTime.Now;
                }

                check = ct.WaitHandle.WaitOne(interval);
            }
        }

        /// <summary>
        /// Asks WMI on the local machine for the operating system version. If several objects come
        /// back, the last one's value is kept; none gives string.Empty.
        /// </summary>
        private string GetOsVersion()
        {
            ManagementObjectSearcher myOperatingSystemObject = new ManagementObjectSearcher(
                        new ManagementScope("\\\\" + Environment.MachineName + "\\root\\cimv2"),
                        new WqlObjectQuery("SELECT Version FROM Win32_OperatingSystem"));
            ManagementObjectCollection MOC = myOperatingSystemObject.Get();
            string retValue = string.Empty;

            foreach (ManagementObject MO in MOC)
            {
                retValue = Convert.ToString(MO["Version"]);
            }

            return retValue;
        }

        #endregion Private Methods

        #region Event Handling

        public event ExecuteLicenseValidationEventHandler ExecuteLicenseValidation;

        #endregion Event Handling

        #region Destructor

        ~License()
        {
            if (licenseCheckCTS != null)
            {
                licenseCheckCTS.Cancel(false);
                licenseCheckCTS.Dispose();
            }
        }

        #endregion Destructor
    }
}
