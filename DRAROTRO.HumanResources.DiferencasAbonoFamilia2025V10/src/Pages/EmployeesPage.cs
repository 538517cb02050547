using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Drarotro.Entities;

namespace Drarotro.Pages
{
    /// <summary>
    /// The employees with their old and new allowance and the difference; finishing posts the
    /// selected differences as monthly pay additions.
    /// </summary>
    public class EmployeesPage : PageBase
    {
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
        };
        private readonly ComboBox cmbRemuneracao = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

        public EmployeesPage(Context context)
            : base(context)
        {
            var bottom = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 30, ColumnCount = 2 };
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            bottom.Controls.Add(new Label { Text = "Remuneração a inserir:", AutoSize = true, Anchor = AnchorStyles.Left });
            bottom.Controls.Add(cmbRemuneracao);
            // Only the tick is editable. The columns are built on binding (under Mono again when the
            // grid joins the form, read-only for a plain list), so this runs each time.
            grid.DataBindingComplete += (s, e) =>
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.ReadOnly = column.DataPropertyName != nameof(Employee.Selected);
                }
            };

            this.Font = new Font("Tahoma", 8.25F);
            this.Size = new Size(500, 300);
            this.Controls.Add(grid);
            this.Controls.Add(bottom);
        }

        /// <summary>
        /// Number of pay additions written by the last CanGoNext.
        /// </summary>
        public int InsertedCount { get; private set; }

        public override void ShowPage()
        {
            grid.DataSource = _context.Employees;
            cmbRemuneracao.DataSource = _context.Remuneracoes;
        }

        /// <summary>
        /// In one transaction: the allowance amounts when the user asked to update them, then one
        /// pay addition per selected employee in the chosen month; committed, or rolled back on
        /// error.
        /// </summary>
        public override bool CanGoNext()
        {
            grid.EndEdit();
            var remuneracao = cmbRemuneracao.SelectedItem as Remuneracao ?? throw new Exception("Selecione a remuneração a inserir.");
            var selected = _context.Employees.Where(e => e.Selected).ToList();
            var company = _context.SelectedCompany;

            _context.Engine.BeginTransaction(company);
            try
            {
                if (_context.AtualizaMontantesAbonoFamilia)
                {
                    _context.Engine.UpdateMontantesApoioFamilia(company);
                }

                foreach (var employee in selected)
                {
                    _context.Engine.InsertEarning(company, employee.Funcionario, employee.Periodo, remuneracao.Codigo, employee.Diferenca, _context.Periodo, $"Diferença abono de família {employee.NomeMes} 2025");
                }

                _context.Engine.CommitTransaction(company);
            }
            catch
            {
                _context.Engine.RollBackTransaction(company);
                throw;
            }

            InsertedCount = selected.Count;
            return true;
        }

        public override string TopText()
        {
            return "Diferenças de abono de família a inserir";
        }
    }
}
