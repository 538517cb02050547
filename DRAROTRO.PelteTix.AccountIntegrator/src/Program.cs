using System;
using System.Windows.Forms;

namespace DRAROTRO.PelteTix.AccountIntegrator
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms requires the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
