/*
 * A wizard page where the user picks a company, an analysis period and the month in which the
 * differences will be entered. ShowPage fills the company list from the engine. CanGoNext checks
 * the dates and copies the choices into the shared _context. It then loads the employees and the
 * eligible pay items inside a progress dialog, so that later pages can read them from the context.
 */
using Drarotro.Entities;
using Drarotro.Extensions.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Drarotro.Pages
{
    public class CompanySelect : PageBase
    {
        /// <summary>
        /// Variável com a lista de entidades.
        /// </summary>
        private List<Company> _companies;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private GroupBox groupBox1;
        private ComboBox cmbCompany;
        private Label label2;
        private DateTimePicker dtpPeriodoInicial;
        private DateTimePicker dtpMesAltMes;
        private Label label4;
        private Label label3;
        private CheckBox chkAtualizaMontantesAbFam;
        private DateTimePicker dtpPeriodoFinal;

        /// <summary>
        /// Construtor por defeito.
        /// </summary>
        /// <param name="context">Contexto.</param>
        public CompanySelect(Context context)
            : base(context)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Companies are reloaded every time the page is shown.
        /// </summary>
        public override void ShowPage()
        {
            // Carregar empresa
            this._companies = new List<Company>(_context.Engine.GetCompanies());
            // Binding a fresh list resets the selection to the first company, or to none if the
            // engine returned no companies.
            cmbCompany.DataSource = this._companies;

            cmbCompany.Focus();
        }

        /// <summary>
        /// Returns false only when no company is selected. Invalid dates, and a load that fails or
        /// is cancelled, throw instead, so the caller must handle exceptions. Example: start
        /// January 2025, end March 2025 and insertion April 2025 pass both checks.
        /// </summary>
        public override bool CanGoNext()
        {
            // A start after the end is rejected. Equal start and end are allowed.
            if(dtpPeriodoInicial.Value > dtpPeriodoFinal.Value)
            {
                throw new Exception("Período inválido.");
            }

            // The insertion month must come strictly after the end of the analysed period. The
            // same month is rejected.
            if (dtpMesAltMes.Value <= dtpPeriodoFinal.Value)
            {
                throw new Exception("Período para inserção de remuneração inválido.");
            }

            // These two values are written before the company check, so they are updated even when
            // the page returns false.
            _context.AtualizaMontantesAbonoFamilia = chkAtualizaMontantesAbFam.Checked;
            // Only the month number of the insertion date is kept.
            _context.Periodo = dtpMesAltMes.Value.Month;

            // With no company selected the page does not advance and nothing is loaded.
            if (cmbCompany.SelectedItem != null)
            {
                // The as cast yields null if the combo holds something other than a Company.
                _context.SelectedCompany = cmbCompany.SelectedItem as Company;

                // Everything runs in one transaction that the finally block always rolls back. The
                // updated allowance amounts are therefore used only for the recalculation and are
                // not kept.
                using (var frm = new ProgressForm(delegate (ProgressChangedEventHandler p, CancelEventArgs a)
                {
                    // The date pickers are read inside the delegate, and p and a are handed to
                    // GetEmployees for progress reporting and cancellation.
                    _context.Engine.BeginTransaction(_context.SelectedCompany);

                    try
                    {
                        if (_context.AtualizaMontantesAbonoFamilia)
                        {
                            _context.Engine.UpdateMontantesApoioFamilia(_context.SelectedCompany);
                        }

                        // ToList enumerates the results before the finally block rolls the
                        // transaction back.
                        _context.Employees = _context.Engine.GetEmployees(_context.SelectedCompany, dtpPeriodoInicial.Value, dtpPeriodoFinal.Value, p, a).ToList();

                        // Lists the pay items under which differences can be entered, leaving out
                        // the six family allowance codes. IsNull turns missing codes into empty
                        // strings, because a NULL in a NOT IN list makes the query return no rows.
                        _context.Remuneracoes = _context.Engine.GetData<Remuneracao>(_context.SelectedCompany, "SELECT Codigo = Remuneracao, Descricao FROM Remuneracoes WHERE Remuneracao NOT IN (select Rem = IsNull(CodAbonoFamilia,'') from ParametrosRHP union select IsNull(CodMajNFilhos,'')  from ParametrosRHP union select IsNull(CodBonifDef,'')  from ParametrosRHP union select IsNull(CodSubVitalicio,'')  from ParametrosRHP union select IsNull(CodTerceiraPessoa,'')  from ParametrosRHP union select IsNull(CodMonoParental,'')  from ParametrosRHP)").ToList();
                    }
                    finally
                    {
                        _context.Engine.RollBackTransaction(_context.SelectedCompany);
                    }
                }))
                {
                    // A dialog closed before the work ended recorded no exception, and the lists are
                    // not complete either.
                    if (frm.ShowDialog(this) != DialogResult.OK)
                    {
                        // An exception raised inside the delegate is surfaced here through frm.ex.
                        throw frm.ex ?? new OperationCanceledException();
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Texto a apresentar no topo da página.
        /// </summary>
        /// <returns>Texto.</returns>
        public override string TopText()
        {
            return "Organização e parâmetros iniciais";
        }

        /// <summary>
        /// Limpar os recurso que estão a ser utilizados.
        /// </summary>
        /// <param name="disposing">Verdadeiro se os recursos geridos deverm ser libertados; caso contrário, falso.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it was created and the call comes from Dispose
            // rather than a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The defaults are a January–March 2025 period and an April 2025 insertion month, which
        /// pass both checks in CanGoNext. The insertion picker cannot go below March 2025, and the
        /// allowance-update box starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dtpPeriodoFinal = new System.Windows.Forms.DateTimePicker();
            this.chkAtualizaMontantesAbFam = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.dtpMesAltMes = new System.Windows.Forms.DateTimePicker();
            this.dtpPeriodoInicial = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbCompany = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(169, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Selecione a organização a utilizar:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dtpPeriodoFinal);
            this.groupBox1.Controls.Add(this.chkAtualizaMontantesAbFam);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.dtpMesAltMes);
            this.groupBox1.Controls.Add(this.dtpPeriodoInicial);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbCompany);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(500, 300);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // chkAtualizaMontantesAbFam
            // 
            this.chkAtualizaMontantesAbFam.AutoSize = true;
            this.chkAtualizaMontantesAbFam.Checked = true;
            this.chkAtualizaMontantesAbFam.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAtualizaMontantesAbFam.Location = new System.Drawing.Point(19, 183);
            this.chkAtualizaMontantesAbFam.Name = "chkAtualizaMontantesAbFam";
            this.chkAtualizaMontantesAbFam.Size = new System.Drawing.Size(303, 17);
            this.chkAtualizaMontantesAbFam.TabIndex = 9;
            this.chkAtualizaMontantesAbFam.Text = "Atualizar configuração dos montantes de abono de família";
            this.chkAtualizaMontantesAbFam.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(146, 91);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(13, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "e";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(157, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Análise para os períodos entre:";
            // 
            // dtpMesAltMes
            // 
            this.dtpMesAltMes.CustomFormat = "MMMM yyyy";
            this.dtpMesAltMes.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpMesAltMes.Location = new System.Drawing.Point(19, 143);
            this.dtpMesAltMes.MinDate = new System.DateTime(2025, 3, 1, 0, 0, 0, 0);
            this.dtpMesAltMes.Name = "dtpMesAltMes";
            this.dtpMesAltMes.ShowUpDown = true;
            this.dtpMesAltMes.Size = new System.Drawing.Size(122, 21);
            this.dtpMesAltMes.TabIndex = 6;
            this.dtpMesAltMes.Value = new System.DateTime(2025, 4, 1, 0, 0, 0, 0);
            // 
            // dtpPeriodoInicial
            // 
            this.dtpPeriodoInicial.CustomFormat = "MMMM yyyy";
            this.dtpPeriodoInicial.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpPeriodoInicial.Location = new System.Drawing.Point(19, 87);
            this.dtpPeriodoInicial.MinDate = new System.DateTime(2025, 1, 1, 0, 0, 0, 0);
            this.dtpPeriodoInicial.Name = "dtpPeriodoInicial";
            this.dtpPeriodoInicial.ShowUpDown = true;
            this.dtpPeriodoInicial.Size = new System.Drawing.Size(122, 21);
            this.dtpPeriodoInicial.TabIndex = 4;
            this.dtpPeriodoInicial.Value = new System.DateTime(2025, 1, 1, 0, 0, 0, 0);
            // 
            // dtpPeriodoFinal
            // 
            this.dtpPeriodoFinal.CustomFormat = "MMMM yyyy";
            this.dtpPeriodoFinal.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpPeriodoFinal.Location = new System.Drawing.Point(165, 85);
            this.dtpPeriodoFinal.MinDate = new System.DateTime(2025, 1, 1, 0, 0, 0, 0);
            this.dtpPeriodoFinal.Name = "dtpPeriodoFinal";
            this.dtpPeriodoFinal.ShowUpDown = true;
            this.dtpPeriodoFinal.Size = new System.Drawing.Size(122, 21);
            this.dtpPeriodoFinal.TabIndex = 10;
            this.dtpPeriodoFinal.Value = new System.DateTime(2025, 3, 1, 0, 0, 0, 0);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 127);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(275, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Período (mês) no qual serão inseridas as remunerações:";
            // 
            // cmbCompany
            // 
            this.cmbCompany.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbCompany.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCompany.FormattingEnabled = true;
            this.cmbCompany.Location = new System.Drawing.Point(19, 33);
            this.cmbCompany.Name = "cmbCompany";
            this.cmbCompany.Size = new System.Drawing.Size(475, 21);
            this.cmbCompany.TabIndex = 1;
            // 
            // CompanySelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "CompanySelect";
            this.Size = new System.Drawing.Size(500, 300);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
