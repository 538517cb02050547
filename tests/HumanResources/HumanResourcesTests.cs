/*
 * Tests the HR wizard against a fresh copy of the test ERP installation for each test. The tests
 * cover product and instance discovery from the install folder or the registry, login rules, and
 * loading employees on CompanySelect inside a transaction that is rolled back. They also cover
 * cancelling that loading from its progress dialog, period validation, posting the ticked
 * differences on EmployeesPage, rolling back when posting fails, progress reporting and
 * ConvertToEntity's column mapping. Every test that makes forms or controls runs its body through
 * WindowsFormsThread.Run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Drarotro.Engines;
using Drarotro.Entities;
using Drarotro.Extensions.Forms;
using Drarotro.Helpers;
using Drarotro.Pages;
using Microsoft.Win32;
using Xunit;

namespace Tests.HumanResources
{
    public class HumanResourcesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own installation
        /// copy, deleted again in Dispose.
        /// </summary>
        private readonly ErpInstallation erp = new ErpInstallation();

        public void Dispose() => erp.Dispose();

        private static EngineV10 Login(string user = "admin", string pwd = "admin", bool winAuth = false)
        {
            // Single makes the helper fail unless exactly one product and exactly one instance are
            // found. ValidateLogin throws an Exception with a message when the login is refused.
            var product = ProductHelper.GetProducts().Single();
            var engine = (EngineV10)Activator.CreateInstance(product.Engine);
            engine.Initialize(product.LinhaProduto, ProductHelper.GetInstances(product.Versao, product.LinhaProduto).Single(), product.Versao);
            engine.ValidateLogin(user, pwd, winAuth);
            return engine;
        }

        /// <summary>
        /// Searches all nested controls. Single fails if the name is missing or appears more than
        /// once.
        /// </summary>
        private static T Find<T>(Control page, string name) where T : Control => (T)page.Controls.Find(name, true).Single();

        /// <summary>
        /// Selects the company and loads the employees as the wizard's second page does.
        /// </summary>
        private static Context LoadCompany(EngineV10 engine, bool atualizaMontantes)
        {
            var context = new Context { Engine = engine };
            var page = new CompanySelect(context);
            page.ShowPage();
            // This choice ends up in context.AtualizaMontantesAbonoFamilia.
            Find<CheckBox>(page, "chkAtualizaMontantesAbFam").Checked = atualizaMontantes;
            // CanGoNext runs the loading that fills the context with the company, period,
            // employees and earnings.
            Assert.True(page.CanGoNext());
            return context;
        }

        [Fact]
        public void Products_V1010FromTheInstallFolder()
        {
            var product = ProductHelper.GetProducts().Single();

            Assert.Equal(101, product.Versao);
            Assert.Equal(Enums.LinhaProdutos.lpEmpresarial, product.LinhaProduto);
            Assert.Equal(typeof(EngineV10), product.Engine);
            // The one instance found is the DEFAULT folder of the copied installation.
            Assert.Equal(new[] { "DEFAULT" }, ProductHelper.GetInstances(101, Enums.LinhaProdutos.lpEmpresarial));
        }

        [Fact]
        public void Products_V1000FromTheRegistry()
        {
            // With the environment variable cleared, discovery falls back to the registry keys
            // written below and reports version 100 instead of 101.
            Environment.SetEnvironmentVariable("PERCURSOSGE100", null);
            // On a 64-bit system the keys go under Wow6432Node, the registry view that 32-bit
            // programs use.
            var root = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\DRAROTRO" : @"SOFTWARE\DRAROTRO";
            using (var adm = Registry.LocalMachine.CreateSubKey(root + @"\SGE100\Default\ADM"))
            {
                adm.SetValue("TipoAmbiente", 0);
                adm.SetValue("PERCURSOAPL", erp.Folder);
            }
            // The Setup key is created empty and closed at once. Only its existence is set up.
            Registry.LocalMachine.CreateSubKey(root + @"\SGE100\Setup").Close();
            try
            {
                var product = ProductHelper.GetProducts().Single();
                var engine = new EngineV10();
                engine.Initialize(product.LinhaProduto, "Default", product.Versao);

                Assert.Equal(100, product.Versao);
                Assert.Equal("Drarotro Executive 10.00", product.DescricaoVersao);
                Assert.Equal("Default", ProductHelper.GetInstances(100, product.LinhaProduto).Single(), ignoreCase: true);
                Assert.Equal(erp.Folder, engine.ErpInstallPath);
            }
            finally
            {
                // Removing the whole tree in finally keeps these keys from reaching later tests,
                // even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(root);
            }
        }

        [Fact]
        public void Login_AcceptsUserOrWindowsLoginAndRefusesTheRest()
        {
            Assert.Equal("admin", Login().UserName);
            // A Windows login as "tester" resolves to a DRAROTRO user whose password, "admin", is
            // returned.
            Assert.Equal("admin", Login("tester", null, true).Password);

            // Each refused login throws a plain Exception whose message names the reason.
            Assert.Equal("Password inválida.", Assert.Throws<Exception>(() => Login("admin", "x")).Message);
            Assert.Equal("Utilizador desativado.", Assert.Throws<Exception>(() => Login("inativo")).Message);
            Assert.Equal("Utilizador inexistente.", Assert.Throws<Exception>(() => Login("ninguem")).Message);
            Assert.Equal("Não existe utilizador DRAROTRO associado ao utilizador atual.", Assert.Throws<Exception>(() => Login("outro", null, true)).Message);
        }

        [Fact]
        public void CompanySelect_ListsHrCompaniesAndLoadsDifferencesInARolledBackTransaction() => WindowsFormsThread.Run(() =>
        {
            using (var engine = Login())
            {
                var context = LoadCompany(engine, true);

                Assert.Equal(new[] { "DEMO", "EUROPA" }, engine.GetCompanies().Select(c => c.Codigo));
                Assert.Equal("Pequena e média empresa", engine.GetCompanies().First().Categoria);
                Assert.Equal("DEMO", context.SelectedCompany.Codigo);
                Assert.True(context.AtualizaMontantesAbonoFamilia);
                Assert.Equal(4, context.Periodo);
                var ana = context.Employees[0];
                Assert.Equal(70.44, ana.ValorAnt);
                Assert.Equal(80.54, ana.ValorNovo);
                // The difference is the new value minus the old one: 80.54 − 70.44 = 10.1.
                Assert.Equal(10.1, ana.Diferenca);
                // Only the first employee starts ticked.
                Assert.Equal(new[] { true, false, false }, context.Employees.Select(e => e.Selected));
                Assert.Equal("R20", context.Remuneracoes.Single().Codigo);
                // The table that the loading used is gone after the rollback, and neither the
                // database nor the company file keeps it.
                Assert.Throws<InvalidOperationException>(() => engine.GetData(context.SelectedCompany, "SELECT Texto FROM ComandosSQL"));
                Assert.DoesNotContain("ComandosSQL", erp.CompanyFile("DEMO"));
            }
        });

        /// <summary>
        /// Holds the loading at its start until the test lets it go, and tells when it ended.
        /// </summary>
        private class HeldEngine : EngineV10
        {
            /// <summary>
            /// Started reports that BeginTransaction was reached, Go lets it continue, and Ended
            /// reports that the rollback finished.
            /// </summary>
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim(), Go = new ManualResetEventSlim(), Ended = new ManualResetEventSlim();

            /// <summary>
            /// Blocks the loading before the transaction opens, so the test can close the dialog
            /// while the loading is still running.
            /// </summary>
            public override void BeginTransaction(Company company)
            {
                Started.Set();
                Go.Wait();
                base.BeginTransaction(company);
            }

            public override void RollBackTransaction(Company company)
            {
                // Ended is set only after the base rollback has returned, so a wait on it means
                // the rollback is done.
                base.RollBackTransaction(company);
                Ended.Set();
            }
        }

        [Fact]
        public void CompanySelect_DoesNotGoOnWhenTheProgressDialogIsClosedWhileLoading() => WindowsFormsThread.Run(() =>
        {
            using (var engine = new HeldEngine())
            {
                engine.Initialize(Enums.LinhaProdutos.lpEmpresarial, "DEFAULT", 101);
                engine.ValidateLogin("admin", "admin", false);
                var context = new Context { Engine = engine };
                var page = new CompanySelect(context);
                page.ShowPage();
                using var timer = new System.Windows.Forms.Timer { Interval = 50 };
                // Ticks on the UI thread every 50 ms and closes the progress dialog as soon as the
                // loading has started.
                timer.Tick += (s, e) => { if (engine.Started.IsSet) Application.OpenForms.OfType<ProgressForm>().SingleOrDefault()?.Close(); };
                timer.Start();
                try
                {
                    // Closing the dialog makes CanGoNext throw OperationCanceledException instead
                    // of going to the next page.
                    Assert.Throws<OperationCanceledException>(() => page.CanGoNext());
                }
                finally
                {
                    timer.Stop();
                    // The held loading is released even when the assertion fails, and the test
                    // then waits for its rollback, so the engine is not disposed while a
                    // transaction is still open.
                    engine.Go.Set();
                    Assert.True(engine.Ended.Wait(5000));
                }
            }
        });

        [Fact]
        public void CompanySelect_RefusesInvalidPeriods() => WindowsFormsThread.Run(() =>
        {
            // The context has no engine, so these checks must fail on the period before any engine
            // call.
            var page = new CompanySelect(new Context());
            Find<DateTimePicker>(page, "dtpPeriodoInicial").Value = new DateTime(2025, 4, 1);
            // A start period of April 2025 is refused.
            Assert.Equal("Período inválido.", Assert.Throws<Exception>(() => page.CanGoNext()).Message);

            Find<DateTimePicker>(page, "dtpPeriodoInicial").Value = new DateTime(2025, 1, 1);
            Find<DateTimePicker>(page, "dtpMesAltMes").Value = new DateTime(2025, 3, 1);
            // With a January start, a March month for inserting the earnings is refused.
            Assert.Equal("Período para inserção de remuneração inválido.", Assert.Throws<Exception>(() => page.CanGoNext()).Message);
        });

        [Fact]
        public void EmployeesPage_PostsTheDifferencesTickedInTheGridAndKeepsTheAllowanceUpdate() => WindowsFormsThread.Run(() =>
        {
            using (var engine = Login())
            {
                var context = LoadCompany(engine, true);
                var page = new EmployeesPage(context);
                page.ShowPage();
                // Hosting the page in a shown form gives the grid a handle, so its data binding
                // makes the rows.
                using var form = new Form { Controls = { page } };
                form.Show();

                // Untick F1 and tick F3 as a user does; the last edit is still open when posting.
                var grid = page.Controls.OfType<DataGridView>().Single();
                // Rows 0 and 2 are edited: the first is set unticked and the third ticked.
                foreach (var row in new[] { 0, 2 })
                {
                    grid.CurrentCell = grid.Rows[row].Cells[nameof(Employee.Selected)];
                    Assert.True(grid.BeginEdit(false));
                    ((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = row == 2;
                }
                Assert.True(grid.Rows[0].Cells[nameof(Employee.Nome)].ReadOnly);
                // CanGoNext commits the edit that is still open, then posts the ticked rows.
                Assert.True(page.CanGoNext());

                Assert.Equal(1, page.InsertedCount);
                var saved = engine.GetData(context.SelectedCompany, "SELECT * FROM AltMensaisRemuneracoes").Rows.Cast<DataRow>().Single();
                // Every field of the saved earning is compared as a string: employee F3, earning
                // R20, period 1, value -5, month 4 of 2025, in EUR.
                Assert.Equal(new object[] { "F3", "R20", "1", "-5", "4", "2025", "EUR" },
                    new[] { "Funcionario", "Remuneracao", "Periodo", "Valor", "Mes", "Ano", "Moeda" }.Select(c => saved[c]));
                // Because the allowance update was chosen in LoadCompany, the company file also
                // records the 2025 DELETE and the F3 employee.
                Assert.Contains("DELETE FROM AbonoFamiliaEscaloes WHERE Ano = 2025", erp.CompanyFile("DEMO"));
                Assert.Contains("<Funcionario>F3</Funcionario>", erp.CompanyFile("DEMO"));
            }
        });

        [Fact]
        public void EmployeesPage_RollsBackWhenAnEarningFails() => WindowsFormsThread.Run(() =>
        {
            using (var engine = Login())
            {
                var context = LoadCompany(engine, false);
                // An extra ticked employee with month 0 makes posting fail partway through.
                context.Employees.Add(new Employee { Funcionario = "F9", Mes = 0, Selected = true });
                var page = new EmployeesPage(context);
                // CreateControl gives the page and its grid a handle without showing the form.
                new Form { Controls = { page } }.CreateControl();
                page.ShowPage();

                Assert.Throws<ArgumentOutOfRangeException>(() => page.CanGoNext());

                // The earnings table is absent from both the company file and the database, so the
                // rows posted before the failure were rolled back too.
                Assert.DoesNotContain("AltMensaisRemuneracoes", erp.CompanyFile("DEMO"));
                Assert.Throws<InvalidOperationException>(() => engine.GetData(context.SelectedCompany, "SELECT * FROM AltMensaisRemuneracoes"));
            }
        });

        [Fact]
        public void GetEmployees_ReportsProgressUpToAHundredAndCancels() => WindowsFormsThread.Run(() =>
        {
            using (var engine = Login())
            {
                var company = engine.GetCompanies().First();
                var steps = new List<int>();
                // Three months from January to March report 33, 66 and 100, the whole-number
                // percentages of 1/3, 2/3 and 3/3.
                engine.GetEmployees(company, new DateTime(2025, 1, 1), new DateTime(2025, 3, 1), (s, e) => steps.Add(e.ProgressPercentage), new CancelEventArgs());

                Assert.Equal(new[] { 33, 66, 100 }, steps);

                var form = new ProgressForm((p, a) => engine.GetEmployees(company, new DateTime(2025, 1, 1), new DateTime(2025, 3, 1), p, a));
                // Cancelling as soon as the dialog is shown makes it end without OK and store the
                // OperationCanceledException in ex.
                form.Shown += (s, e) => form.Cancel();
                Assert.NotEqual(DialogResult.OK, form.ShowDialog());
                Assert.IsType<OperationCanceledException>(form.ex);
            }
        });

        /// <summary>
        /// A target type for ConvertToEntity. It has a non-nullable int, a nullable int, and a
        /// string that has no matching column.
        /// </summary>
        public class Row
        {
            public int NumProc { get; set; }
            public int? Mes { get; set; }
            public string Nome { get; set; }
        }

        [Fact]
        public void ConvertToEntity_MatchesColumnsIgnoringCaseAndNullables()
        {
            var table = new DataTable();
            // Column names differ from the properties only in case, and the string "12" still
            // converts to the int 12.
            table.Columns.Add("NUMPROC", typeof(string));
            table.Columns.Add("mes", typeof(object));
            // Outra has no matching property and is ignored. Nome has no matching column and stays
            // null.
            table.Columns.Add("Outra");
            table.Rows.Add("12", DBNull.Value, "x");
            table.Rows.Add(DBNull.Value, "3", "y");

            var row = EngineBase.ConvertToEntity<Row>(table.Rows[0]);
            Assert.Equal(12, row.NumProc);
            Assert.Null(row.Mes);
            Assert.Null(row.Nome);
            // DBNull cannot go into the non-nullable NumProc, so this row throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => EngineBase.ConvertToEntity<Row>(table.Rows[1]));
        }
    }
}
