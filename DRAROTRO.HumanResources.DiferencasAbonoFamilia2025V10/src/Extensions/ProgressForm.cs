using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Drarotro.Extensions.Forms
{
    /// <summary>
    /// Modal dialog that runs the work off the UI thread and shows its reported progress. It closes
    /// with DialogResult.OK when the work ends well; otherwise the exception, a cancellation
    /// included, is kept in ex.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly Action<ProgressChangedEventHandler, CancelEventArgs> _work;
        /// <summary>
        /// Shared with the work, which is handed it to check Cancel; the Cancel button only sets
        /// the flag and does not stop the task.
        /// </summary>
        private readonly CancelEventArgs _cancelArgs = new CancelEventArgs();
        private readonly ProgressBar progressBar;
        private readonly Label lblStatus;
        private readonly Button btnCancel;

        public Exception ex;

        public ProgressForm(Action<ProgressChangedEventHandler, CancelEventArgs> work)
        {
            _work = work;

            this.lblStatus = new Label { Location = new Point(12, 12), Size = new Size(360, 20), Text = "A processar..." };
            this.progressBar = new ProgressBar { Location = new Point(12, 38), Size = new Size(360, 23), Minimum = 0, Maximum = 100 };
            this.btnCancel = new Button { Location = new Point(297, 72), Size = new Size(75, 23), Text = "Cancelar" };
            this.btnCancel.Click += (s, e) =>
            {
                _cancelArgs.Cancel = true;
                btnCancel.Enabled = false;
            };

            this.Font = new Font("Tahoma", 8.25F);
            this.Text = "Aguarde";
            this.ClientSize = new Size(384, 107);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            // Without a close box the dialog is meant to end when the continuation sets
            // DialogResult.
            this.ControlBox = false;
            this.Controls.AddRange(new Control[] { lblStatus, progressBar, btnCancel });
        }

        /// <summary>
        /// Asks the work to stop, as the Cancel button does.
        /// </summary>
        public void Cancel()
        {
            btnCancel.PerformClick();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Started in OnShown so the window handle exists for BeginInvoke; the continuation
            // goes back to the UI thread before touching ex and DialogResult.
            Task.Run(() => _work(OnProgress, _cancelArgs)).ContinueWith(t => BeginInvoke(new Action(() =>
            {
                // A faulted task wins over the flag; work that saw Cancel and returned normally
                // still ends with an OperationCanceledException.
                ex = t.Exception?.GetBaseException() ?? (_cancelArgs.Cancel ? new OperationCanceledException() : null);
                DialogResult = ex == null ? DialogResult.OK : DialogResult.Cancel;
            })));
        }

        private void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the worker thread, so the controls are updated through BeginInvoke.
            // ProgressPercentage must lie in 0..100 or setting Value throws.
            BeginInvoke(new Action(() =>
            {
                progressBar.Value = e.ProgressPercentage;
                lblStatus.Text = Convert.ToString(e.UserState);
            }));
        }
    }
}
