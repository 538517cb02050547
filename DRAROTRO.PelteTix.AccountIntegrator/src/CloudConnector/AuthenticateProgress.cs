using System.Drawing;
using System.Windows.Forms;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    /// <summary>
    /// Shows the device-flow user code while the sign-in is polled; the polling closes it by setting
    /// DialogResult, and Cancel closes it.
    /// </summary>
    internal class AuthenticateProgress : Form
    {
        public AuthenticateProgress(string userCode)
        {
            var lblInfo = new Label { Location = new Point(12, 12), Size = new Size(360, 32), Text = "Autorize o acesso no browser com o código:" };
            var lblCode = new Label { Name = "lblCode", Location = new Point(12, 48), Size = new Size(360, 30), Font = new Font("Tahoma", 14F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter, Text = userCode };
            // Its DialogResult closes the modal form with Cancel without a handler; as
            // CancelButton, Esc does the same.
            var btnCancel = new Button { Location = new Point(297, 90), Size = new Size(75, 23), Text = "Cancelar", DialogResult = DialogResult.Cancel };

            this.Text = "Autenticação PelteTix";
            this.Font = new Font("Tahoma", 8.25F);
            this.ClientSize = new Size(384, 125);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            // Fixed size with no maximize or minimize, so the dialog keeps its layout while the
            // sign-in is polled.
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { lblInfo, lblCode, btnCancel });
        }
    }
}
