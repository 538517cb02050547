using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Engines;
using DRAROTRO.PelteTix.AccountIntegrator.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Helpers;
using DRAROTRO.PelteTix.AccountIntegrator.Properties;
using CloudCompany = DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities.Company;

namespace DRAROTRO.PelteTix.AccountIntegrator
{
    /// <summary>
    /// Walks the integration in order: ERP login, destination company with its journals and
    /// document types, cloud subscription, company and pay run, download, dimension keys,
    /// validation and posting. Errors show as messages and leave the form usable.
    /// </summary>
    internal class MainForm : Form
    {
        private readonly ComboBox cmbProduct = Combo(), cmbInstance = Combo(), cmbCompany = Combo(), cmbJournal = Combo(), cmbDocument = Combo();
        private readonly ComboBox cmbSubscription = Combo(), cmbCloudCompany = Combo(), cmbPayment = Combo();
        private readonly ComboBox cmbAnalitica = Combo(), cmbCentros = Combo(), cmbFuncoes = Combo();
        private readonly TextBox txtUser = new TextBox(), txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox chkWinAuth = new CheckBox { Text = "Autenticação Windows", AutoSize = true }, chkDraft = new CheckBox { Text = "Gravar como rascunho", AutoSize = true };
        private readonly DateTimePicker dtpMonth = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MMMM yyyy", ShowUpDown = true };
        private readonly DateTimePicker dtpPosting = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 16 };
        private readonly Label lblStatus = new Label { Dock = DockStyle.Bottom, Height = 20 };
        /// <summary>
        /// Replaced on each login; Cancelar lista sets the flag only on the latest one, the one the
        /// company listing receives.
        /// </summary>
        private CancelEventArgs listCancel;
        /// <summary>
        /// Null until a login succeeds; selecting a company, validating and posting throw before
        /// then, and Try shows that as a message.
        /// </summary>
        private EngineBase erp;
        /// <summary>
        /// Created on Load inside Try, so a bad address setting shows as a message instead of
        /// failing the constructor.
        /// </summary>
        private CloudConnector.Engine cloud;
        /// <summary>
        /// Last downloaded entry; null until Descarregar succeeds, and validation stops with a
        /// message while it is.
        /// </summary>
        private Data data;

        public MainForm()
        {
            Text = "PelteTix - Integração contabilística";
            Font = new Font("Tahoma", 8.25F);
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterScreen;

            var erpBox = Box("ERP de destino", 10, 10, 740, 200);
            Place(erpBox, "Produto:", cmbProduct, 0, 0);
            Place(erpBox, "Instância:", cmbInstance, 1, 0);
            Place(erpBox, "Utilizador:", txtUser, 0, 1);
            Place(erpBox, "Password:", txtPassword, 1, 1);
            Place(erpBox, string.Empty, chkWinAuth, 0, 2);
            Place(erpBox, string.Empty, Button("Entrar", async (s, e) => await LoginAsync()), 1, 2);
            Place(erpBox, "Empresa:", cmbCompany, 0, 3);
            // Only flags the listing started by the last login; before any login it does nothing.
            Place(erpBox, string.Empty, Button("Cancelar lista", (s, e) => { if (listCancel != null) listCancel.Cancel = true; }), 1, 3);
            Place(erpBox, "Diário:", cmbJournal, 0, 4);
            Place(erpBox, "Documento:", cmbDocument, 1, 4);

            var cloudBox = Box("PelteTix", 10, 215, 740, 150);
            Place(cloudBox, string.Empty, Button("Ligar", async (s, e) => await Run(async () => cmbSubscription.DataSource = await cloud.GetSubscriptionsAsync())), 0, 0);
            Place(cloudBox, "Subscrição:", cmbSubscription, 0, 1);
            Place(cloudBox, "Empresa:", cmbCloudCompany, 1, 1);
            Place(cloudBox, "Mês:", dtpMonth, 0, 2);
            Place(cloudBox, string.Empty, Button("Procurar", async (s, e) => await Run(async () => cmbPayment.DataSource = await cloud.GetPaymentsAsync((Subscription)cmbSubscription.SelectedItem, (CloudCompany)cmbCloudCompany.SelectedItem, dtpMonth.Value))), 1, 2);
            Place(cloudBox, "Processamento:", cmbPayment, 0, 3);
            Place(cloudBox, string.Empty, Button("Descarregar", async (s, e) => await DownloadAsync()), 1, 3);

            var postBox = Box("Lançamento", 10, 370, 740, 140);
            Place(postBox, "Analítica:", cmbAnalitica, 0, 0);
            Place(postBox, "Centro custo:", cmbCentros, 1, 0);
            Place(postBox, "Funções:", cmbFuncoes, 0, 1);
            Place(postBox, "Data:", dtpPosting, 1, 1);
            Place(postBox, string.Empty, chkDraft, 0, 2);
            Place(postBox, string.Empty, Button("Validar", (s, e) => ValidateDocument(true)), 1, 2);
            Place(postBox, string.Empty, Button("Gravar", (s, e) => Post()), 1, 3);

            Controls.AddRange(new Control[] { erpBox, cloudBox, postBox, lblStatus, progressBar });

            // Instances come from the product's own engine; with no product the list is cleared.
            cmbProduct.SelectedIndexChanged += (s, e) => Try(() => cmbInstance.DataSource = cmbProduct.SelectedItem is DtoProduct product ? product.Engine.GetInstances(product) : null);
            // SelectionChangeCommitted fires only on a user choice, so filling the list and
            // clearing the selection after login do not run the checks.
            cmbCompany.SelectionChangeCommitted += (s, e) => Try(SelectCompany);
            // Also fires when the subscriptions list is set, so connecting loads the companies of
            // the first subscription.
            cmbSubscription.SelectedIndexChanged += async (s, e) => await Run(async () => cmbCloudCompany.DataSource = cmbSubscription.SelectedItem is Subscription subscription ? await cloud.GetCompaniesAsync(subscription) : null);
            Load += (s, e) => Try(() =>
            {
                cloud = new CloudConnector.Engine(this, Settings.Default.IdentityServerBaseAddress, Settings.Default.ProductBaseAddress);
                cmbProduct.DisplayMember = nameof(DtoProduct.DescricaoVersao);
                // This EngineV10 only lists the products; each product carries the engine used at
                // login.
                cmbProduct.DataSource = new EngineV10().GetSupportedProducts();
            });
        }

        /// <summary>
        /// The downloaded entry with the distinct dimension keys of its lines.
        /// </summary>
        internal static Data ToData(AccountDocument document)
        {
            // Lines without dimensions are skipped and keys are grouped so each appears once, with
            // the first line's description. E.g. three line dimensions with keys A, A and B give
            // two sets, A and B.
            return new Data
            {
                accountDocument = document,
                DimensionSet = document.JournalLines.Where(l => l.Dimensions != null).SelectMany(l => l.Dimensions)
                    .GroupBy(d => d.Key).Select(g => new DimensionSet { Key = g.Key, KeyDescription = g.First().KeyDescription }).ToList()
            };
        }

        private async Task LoginAsync()
        {
            await Run(async () =>
            {
                // The ?? turns an empty choice into a readable message instead of a null reference
                // later.
                var product = (DtoProduct)cmbProduct.SelectedItem ?? throw new Exception("Selecione o produto.");
                // The engine belongs to the product item, so logging in again with the same
                // product reinitializes the same object.
                var engine = product.Engine;
                engine.Initialize(product, (string)cmbInstance.SelectedItem);
                // With Windows authentication the user is the current Windows user; the password
                // box is passed either way.
                engine.ValidateLogin(chkWinAuth.Checked ? Environment.UserName : txtUser.Text, txtPassword.Text, chkWinAuth.Checked);
                // erp is set only after ValidateLogin returns without throwing.
                erp = engine;

                listCancel = new CancelEventArgs();
                // Captured locally so this listing keeps its own flag even if another login
                // replaces listCancel.
                var cancel = listCancel;
                // Raised on the worker thread and applied through BeginInvoke. UserState must be a
                // string or null, and the percentage 0..100.
                ProgressChangedEventHandler progress = (s, e) => BeginInvoke(new Action(() => { progressBar.Value = e.ProgressPercentage; lblStatus.Text = (string)e.UserState; }));
                // The listing runs off the UI thread; the await resumes on the UI thread to fill
                // the combo.
                cmbCompany.DataSource = (await Task.Run(() => engine.GetCompanies(progress, cancel))).ToList();
                // No company is preselected, so the user must commit a choice, and that runs
                // SelectCompany.
                cmbCompany.SelectedIndex = -1;
                lblStatus.Text = "Selecione a empresa de destino.";
            });
        }

        private void SelectCompany()
        {
            // Cleared first so a refused company leaves no journals or document types from the
            // previous one.
            cmbJournal.DataSource = cmbDocument.DataSource = null;
            var company = (Engines.Company)cmbCompany.SelectedItem;
            if (!erp.UserHasRequiredPermissions(erp.UserName, company.Codigo))
                throw new Exception("O utilizador não tem permissões para integrar documentos na empresa " + company.Codigo + ".");
            if (!erp.IsVersionValid(company.Codigo))
                throw new Exception("A versão da empresa " + company.Codigo + " não é suportada.");

            // Journals and document types are read only after both checks passed.
            cmbJournal.DataSource = erp.GetJournals(null, null).ToList();
            cmbDocument.DataSource = erp.GetDocuments(null, null).ToList();
        }

        private async Task DownloadAsync()
        {
            await Run(async () =>
            {
                // Only the pay run is checked here; subscription and company are passed as
                // selected.
                var document = await cloud.GetDocumentAsync((Subscription)cmbSubscription.SelectedItem, (CloudCompany)cmbCloudCompany.SelectedItem,
                    (Payment)cmbPayment.SelectedItem ?? throw new Exception("Selecione o processamento."));
                data = ToData(document);
                foreach (var combo in new[] { cmbAnalitica, cmbCentros, cmbFuncoes })
                {
                    // Each dimension combo starts with a "(nenhuma)" entry with a null key, so
                    // choosing it gives a null dimension in Parameters.
                    combo.DataSource = new[] { new DimensionSet { KeyDescription = "(nenhuma)" } }.Concat(data.DimensionSet).ToList();
                }
                // The posting date starts as the document's and may be changed before posting.
                dtpPosting.Value = document.PostingDate;
                lblStatus.Text = document + ": " + document.JournalLines.Length + " linhas.";
            });
        }

        /// <summary>
        /// Read from the controls on each validation and posting; the posting date is split into
        /// year, month and day. Journal, document type and dimensions may be null.
        /// </summary>
        private Parameters Parameters()
        {
            return new Parameters
            {
                DestCompany = (Engines.Company)cmbCompany.SelectedItem ?? throw new Exception("Selecione a empresa de destino."),
                Year = dtpPosting.Value.Year,
                Month = dtpPosting.Value.Month,
                Day = dtpPosting.Value.Day,
                Diario = ((ParCodigoDescricao)cmbJournal.SelectedItem)?.Codigo,
                TipoDocumento = ((ParCodigoDescricao)cmbDocument.SelectedItem)?.Codigo,
                DimensaoAnalitica = ((DimensionSet)cmbAnalitica.SelectedItem)?.Key,
                DimensaoCC = ((DimensionSet)cmbCentros.SelectedItem)?.Key,
                DimensaoFuncoes = ((DimensionSet)cmbFuncoes.SelectedItem)?.Key
            };
        }

        private bool ValidateDocument(bool report)
        {
            bool valid = false;
            // Try shows any exception and leaves valid false, so Post stops as well.
            Try(() =>
            {
                if (data == null)
                    throw new Exception("Descarregue o lançamento.");
                // When invalid, errors is shown as it comes; the first out value is not used.
                valid = erp.ValidaDocumento(Parameters(), data.accountDocument, out _, out var errors);
                if (!valid)
                    MessageBox.Show(this, errors, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else if (report)
                    MessageBox.Show(this, "O documento é válido.", Text);
            });
            return valid;
        }

        private void Post()
        {
            // Posting always validates first, silently when the document is valid; otherwise the
            // errors show and nothing is posted.
            if (!ValidateDocument(false))
                return;
            Try(() =>
            {
                // data is set here because validation passed. Any warnings follow the journal
                // number on success and are shown alone on failure.
                if (erp.GravaDocumento(Parameters(), data.accountDocument, chkDraft.Checked, out var numDiario, out var warnings))
                    MessageBox.Show(this, "Documento gravado com o número de diário " + numDiario + "." + (string.IsNullOrWhiteSpace(warnings) ? string.Empty : Environment.NewLine + warnings), Text);
                else
                    MessageBox.Show(this, warnings, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            });
        }

        private async Task Run(Func<Task> action)
        {
            try
            {
                UseWaitCursor = true;
                // Awaited inside the try, so faults of the async work reach the handlers below.
                await action();
            }
            catch (CloudConnector.Connector.AccessException ex) when (ex.Message == new CloudConnector.Connector.AccessException().Message)
            {
                // Thrown without a message when the sign-in was cancelled or refused.
                MessageBox.Show(this, "A autenticação no PelteTix não foi concluída.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace; the user sees only the message.
                System.Diagnostics.Trace.TraceError(ex.ToString());
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Reset in finally so a failure never leaves the wait cursor on.
                UseWaitCursor = false;
            }
        }

        private void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static ComboBox Combo() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 110 };
            button.Click += click;
            return button;
        }

        private static GroupBox Box(string text, int x, int y, int width, int height) => new GroupBox { Text = text, Location = new Point(x, y), Size = new Size(width, height) };

        private static void Place(Control box, string label, Control control, int column, int row)
        {
            // Two columns 365 px apart and rows 30 px apart; e.g. column 1, row 3 puts the label
            // at (375, 113) and the control at (475, 110).
            int x = 10 + column * 365, y = 20 + row * 30;
            box.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), Size = new Size(95, 20) });
            control.Location = new Point(x + 100, y);
            // Buttons and check boxes keep their own width; other inputs get 250 px.
            if (!(control is Button) && !(control is CheckBox))
                control.Width = 250;
            box.Controls.Add(control);
        }
    }
}
