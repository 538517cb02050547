using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Drarotro.Engines;
using Drarotro.Helpers;

namespace Drarotro.Pages
{
    /// <summary>
    /// Product, instance and ERP credentials; Next logs in and hands the engine on.
    /// </summary>
    public class LoginPage : PageBase
    {
        private readonly ComboBox cmbProduct = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = nameof(DtoProduct.DescricaoVersao) };
        private readonly ComboBox cmbInstance = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtUser = new TextBox();
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox chkWindowsAuth = new CheckBox { Text = "Autenticação Windows", AutoSize = true };

        public LoginPage(Context context)
            : base(context)
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(16) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(layout, "Produto:", cmbProduct);
            AddRow(layout, "Instância:", cmbInstance);
            AddRow(layout, "Utilizador:", txtUser);
            AddRow(layout, "Password:", txtPassword);
            AddRow(layout, string.Empty, chkWindowsAuth);

            // Picking a product reloads its instances; setting the products list selects the first
            // one, which fills them too.
            cmbProduct.SelectedIndexChanged += (s, e) => LoadInstances();
            chkWindowsAuth.CheckedChanged += (s, e) => txtUser.Enabled = txtPassword.Enabled = !chkWindowsAuth.Checked;

            this.Font = new Font("Tahoma", 8.25F);
            this.Size = new Size(500, 300);
            this.Controls.Add(layout);
        }

        public override void ShowPage()
        {
            // Loaded once, so coming back with Back keeps the list and the current choice.
            if (cmbProduct.DataSource == null)
            {
                cmbProduct.DataSource = ProductHelper.GetProducts().ToList();
            }
            cmbProduct.Focus();
        }

        /// <summary>
        /// Creates the product's engine, initializes it and validates the login; with Windows
        /// authentication the current Windows user is passed.
        /// </summary>
        public override bool CanGoNext()
        {
            var product = cmbProduct.SelectedItem as DtoProduct ?? throw new Exception("Selecione o produto.");
            var instance = cmbInstance.SelectedItem as string ?? throw new Exception("Selecione a instância.");

            // Product.Engine is a type deriving from EngineBase with a parameterless constructor;
            // every Next creates a new engine.
            var engine = (EngineBase)Activator.CreateInstance(product.Engine);
            engine.Initialize(product.LinhaProduto, instance, product.Versao);
            // A failure here throws before the context changes, so the earlier engine stays in
            // place and the wizard stays on this page.
            engine.ValidateLogin(chkWindowsAuth.Checked ? Environment.UserName : txtUser.Text, txtPassword.Text, chkWindowsAuth.Checked);

            (_context.Engine as IDisposable)?.Dispose();
            _context.Engine = engine;
            return true;
        }

        public override string TopText()
        {
            return "Autenticação no ERP";
        }

        private void LoadInstances()
        {
            var product = cmbProduct.SelectedItem as DtoProduct;
            // With no product selected the instances list is cleared.
            cmbInstance.DataSource = product == null ? null : ProductHelper.GetInstances(product.Versao, product.LinhaProduto);
        }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(control);
        }
    }
}
