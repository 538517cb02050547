using System;
using System.Drawing;
using System.Windows.Forms;
using Drarotro.Pages;

namespace DRAROTRO.HumanResources.DiferencasAbonoFamilia2025V10
{
    /// <summary>
    /// The wizard host: the page's top text, the page, and Back / Next / Cancel over one Context.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Context _context = new Context();
        private readonly PageBase[] _pages;
        private readonly Label lblTop = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font("Tahoma", 11F, FontStyle.Bold), Padding = new Padding(12, 10, 0, 0), BackColor = Color.White };
        private readonly Panel pnlPage = new Panel { Dock = DockStyle.Fill };
        private readonly Button btnBack = new Button { Text = "< Anterior", Size = new Size(85, 25) };
        private readonly Button btnNext = new Button { Text = "Seguinte >", Size = new Size(85, 25) };
        private readonly Button btnCancel = new Button { Text = "Cancelar", Size = new Size(85, 25) };
        /// <summary>
        /// CurrentPage throws while this is -1, so nothing may read it before Load shows page 0.
        /// </summary>
        private int _current = -1;

        public MainForm()
        {
            // Array order is the wizard order; the last page must be EmployeesPage, since Next
            // casts to it.
            _pages = new PageBase[] { new LoginPage(_context), new CompanySelect(_context), new EmployeesPage(_context) };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            // Right-to-left flow puts the first added control rightmost, so the buttons read Back,
            // Next, Cancel from left to right.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnNext, btnBack });
            btnBack.Click += (s, e) => ShowPage(_current - 1);
            btnNext.Click += (s, e) => Next();
            btnCancel.Click += (s, e) => Close();

            this.Text = "Diferenças Abono de Família 2025";
            this.Font = new Font("Tahoma", 8.25F);
            this.ClientSize = new Size(640, 420);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(pnlPage);
            this.Controls.Add(lblTop);
            this.Controls.Add(buttons);
            this.Load += (s, e) => ShowPage(0);
        }

        public PageBase CurrentPage => _pages[_current];

        /// <summary>
        /// Moves on when the page allows it; on the last page the posting is reported and the
        /// wizard closes. An exception's message is shown instead.
        /// </summary>
        public void Next()
        {
            try
            {
                if (!CurrentPage.CanGoNext())
                {
                    return;
                }

                // On the last page Next finishes the wizard instead of moving on.
                if (_current == _pages.Length - 1)
                {
                    MessageBox.Show(this, $"Foram inseridas {((EmployeesPage)CurrentPage).InsertedCount} alterações mensais de remunerações.", Text);
                    Close();
                    return;
                }

                ShowPage(_current + 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowPage(int index)
        {
            var previous = _current;
            // _current moves first so CurrentPage returns the new page; a failure restores it
            // below.
            _current = index;
            try
            {
                CurrentPage.ShowPage();
            }
            catch (Exception ex)
            {
                _current = previous;
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // With no page shown yet there is none to stay on.
                if (_current < 0)
                {
                    Close();
                }
                return;
            }

            // The panel is swapped only after the page's ShowPage succeeded, so a failure leaves
            // the old page on screen.
            pnlPage.Controls.Clear();
            CurrentPage.Dock = DockStyle.Fill;
            pnlPage.Controls.Add(CurrentPage);
            lblTop.Text = CurrentPage.TopText();
            btnBack.Enabled = _current > 0;
            btnNext.Text = _current == _pages.Length - 1 ? "Concluir" : "Seguinte >";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            (_context.Engine as IDisposable)?.Dispose();
            base.OnFormClosed(e);
        }
    }
}
