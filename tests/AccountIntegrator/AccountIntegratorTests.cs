using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAROTRO.PelteTix.AccountIntegrator;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Engines;
using DRAROTRO.PelteTix.AccountIntegrator.Properties;
using Xunit;
using CloudEngine = DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Engine;

namespace Tests.AccountIntegrator
{
    public class AccountIntegratorTests : IDisposable
    {
        private readonly ErpInstallation erp = new ErpInstallation();
        private readonly PelteTixCloudStandIn.PelteTixCloudStandIn cloud = new PelteTixCloudStandIn.PelteTixCloudStandIn(FreePort.Next(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "pelteTixCloud.json"));
        private readonly Form window = WindowsFormsThread.Run(() => new Form());

        public AccountIntegratorTests()
        {
            // Reading Handle on the forms thread creates the window's native handle there; a
            // control without a handle cannot be invoked, so calls marshalled onto this window
            // from other threads need it first.
            WindowsFormsThread.Run(() => window.Handle);
            // Settings.Default is shared by all tests, so each one starts signed out: with no
            // saved token, the first cloud call begins a device sign-in.
            Settings.Default.Token = null;
        }

        public void Dispose()
        {
            cloud.Dispose();
            WindowsFormsThread.Run(window.Dispose);
            erp.Dispose();
        }

        /// <summary>
        /// Uses the single product and single instance that EngineV10 reports; Single throws if
        /// there are none or several. ValidateLogin throws on bad credentials, with the messages
        /// the first test checks.
        /// </summary>
        private static EngineBase Login(string user = "admin", string pwd = "admin")
        {
            var product = new EngineV10().GetSupportedProducts().Single();
            product.Engine.Initialize(product, product.Engine.GetInstances(product).Single());
            product.Engine.ValidateLogin(user, pwd, false);
            return product.Engine;
        }

        /// <summary>
        /// Runs a cloud call off the forms thread while the forms thread pumps the window's messages, as
        /// the form's message loop does, so that the sign-in dialog can show.
        /// </summary>
        private static T Pump<T>(Func<Task<T>> call) => WindowsFormsThread.Run(() =>
        {
            var task = Task.Run(call);
            while (!task.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The task is already complete, so this does not block. GetAwaiter().GetResult()
            // rethrows the call's own exception rather than an AggregateException, which lets
            // tests assert on HttpRequestException directly.
            return task.GetAwaiter().GetResult();
        });

        private CloudEngine Cloud() => new CloudEngine(window, cloud.BaseAddress, cloud.BaseAddress);

        /// <summary>
        /// DestCompany is the first company the ERP lists, DEMO in the test data. Journal 10 exists
        /// there; the posting test passes 99 to get a validation error.
        /// </summary>
        private Parameters Parameters(EngineBase engine, string journal = "10") => new Parameters
        {
            DestCompany = engine.GetCompanies((s, e) => { }, new CancelEventArgs()).First(),
            Year = 2025, Month = 1, Day = 31, Diario = journal, TipoDocumento = "SAL",
            DimensaoAnalitica = "AN", DimensaoCC = "CC", DimensaoFuncoes = "FN"
        };

        /// <summary>
        /// Each call needs the previous result: the one subscription, its first company, then the
        /// one payment of January 2025, whose document is returned. Single throws if the data
        /// yields none or several.
        /// </summary>
        private AccountDocument Download()
        {
            var engine = Cloud();
            var subscription = Pump(() => engine.GetSubscriptionsAsync()).Single();
            var company = Pump(() => engine.GetCompaniesAsync(subscription)).First();
            var payment = Pump(() => engine.GetPaymentsAsync(subscription, company, new DateTime(2025, 1, 1))).Single();
            return Pump(() => engine.GetDocumentAsync(subscription, company, payment));
        }

        [Fact]
        public void Products_InstancesAndLogin()
        {
            var product = new EngineV10().GetSupportedProducts().Single();

            Assert.Equal(erp.Folder, product.Location);
            Assert.IsType<EngineV10>(product.Engine);
            Assert.Equal(new[] { "DEFAULT" }, product.Engine.GetInstances(product));
            Assert.Equal("admin", Login().UserName);
            Assert.Equal("Password inválida.", Assert.Throws<Exception>(() => Login("admin", "x")).Message);
            Assert.Equal("Utilizador desativado.", Assert.Throws<Exception>(() => Login("inativo")).Message);
        }

        [Fact]
        public void Companies_ChecksJournalsAndDocuments()
        {
            var engine = Login();
            var steps = new List<int>();
            var cancel = new CancelEventArgs();

            Assert.Equal(new[] { "DEMO", "EUROPA", "FORA" }, engine.GetCompanies((s, e) => steps.Add(e.ProgressPercentage), new CancelEventArgs()).Select(c => c.Codigo));
            Assert.Equal(new[] { 0, 20, 30, 47, 65, 82, 100 }, steps);
            // The handler sets Cancel at the first step above 30, that is 47, and the result then
            // holds only DEMO.
            Assert.Equal(new[] { "DEMO" }, engine.GetCompanies((s, e) => cancel.Cancel = e.ProgressPercentage > 30, cancel).Select(c => c.Codigo));

            Assert.True(engine.UserHasRequiredPermissions("admin", "DEMO"));
            Assert.False(engine.UserHasRequiredPermissions("admin", "FORA"));
            Assert.False(engine.UserHasRequiredPermissions("inativo", "DEMO"));
            Assert.True(engine.IsVersionValid("DEMO"));
            Assert.Equal("10 - Salários", engine.GetJournals(null, null).Single().ToString());
            Assert.Equal("SAL", engine.GetDocuments(null, null).Single().Codigo);
            Assert.False(engine.IsVersionValid("EUROPA"));
        }

        [Fact]
        public void SignIn_SavesAndReusesTheTokenAndSignsInAgainAfter401()
        {
            Assert.Equal("ACME", Pump(() => Cloud().GetSubscriptionsAsync()).Single().Description);
            Assert.Equal(1, cloud.DeviceAuthorizations);
            Assert.True(Settings.Default.Token.ValidUntil > DateTime.Now.AddMinutes(50));

            Pump(() => Cloud().GetSubscriptionsAsync());
            Assert.Equal(1, cloud.DeviceAuthorizations);

            // With tokens revoked, the API answers 401 and the engine signs in again, which issues
            // a second device code.
            cloud.RevokeTokens();
            Pump(() => Cloud().GetSubscriptionsAsync());
            Assert.Equal(2, cloud.DeviceAuthorizations);
        }

        [Fact]
        public void Cloud_BrowsesAndDownloadsWithDimensions()
        {
            var engine = Cloud();
            var subscription = Pump(() => engine.GetSubscriptionsAsync()).Single();
            var companies = Pump(() => engine.GetCompaniesAsync(subscription));
            var payments = Pump(() => engine.GetPaymentsAsync(subscription, companies[0], new DateTime(2025, 2, 15)));
            var byKeys = Pump(() => engine.GetDocumentExAsync(subscription, companies[0], payments.Single()));
            var byId = Download();
            var data = MainForm.ToData(byId);

            Assert.Equal(new[] { "ACME (ACME)", "Beta (BETA)" }, companies.Select(c => c.ToString()));
            Assert.Equal("P2", payments.Single().Key);
            Assert.Equal("Feb", byKeys.Remarks);
            Assert.Equal("Jan", byId.Remarks);
            Assert.Equal("C1", byId.JournalLines[0].Dimensions[0].Value);
            Assert.Same(byId.JournalLines[0].Dimensions, byId.JournalLines[1].Dimensions);
            Assert.Null(byId.JournalLines[3].Dimensions);
            Assert.Equal(new[] { "CC - CC desc", "AN - AN desc", "FN - FN desc" }, data.DimensionSet.Select(d => d.ToString()));
            Assert.Equal("A empresa NONE não existe.", Assert.Throws<HttpRequestException>(() =>
                Pump(() => engine.GetPaymentsAsync(subscription, new DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities.Company { Key = "NONE" }, new DateTime(2025, 1, 1)))).Message);
        }

        [Fact]
        public void Posting_ValidatesAndSavesGroupedLines()
        {
            var engine = Login();
            var document = Download();

            Assert.False(engine.ValidaDocumento(Parameters(engine, "99"), document, out _, out var errors));
            Assert.Equal("O diário 99 não existe.", errors);
            Assert.True(engine.ValidaDocumento(Parameters(engine), document, out _, out errors));
            // Two postings of the same document get numbers 1 and 2. The last assert shows the
            // first, posted with true, saved with Rascunho True and the second with False.
            Assert.True(engine.GravaDocumento(Parameters(engine), document, true, out var first, out _));
            Assert.True(engine.GravaDocumento(Parameters(engine), document, false, out var second, out _));
            Assert.Equal(1, first);
            Assert.Equal(2, second);

            // Each row reads TipoLinha, then Conta, Centro and Funcao run together, then
            // ContaOrigem, Natureza, ValorOrigem and Lote. An empty column leaves a double space,
            // and a row with no Conta shows only its centre or function (O C1, C F1). The F rows
            // balance: debits 1500 + 800 + 50 = 2350 and credits 50 + 2300 = 2350.
            var lines = engine.Motor.ConsultaDataTable("SELECT * FROM LinhasContabilidade").Rows.Cast<DataRow>().Take(9)
                .Select(r => $"{r["TipoLinha"]} {r["Conta"]}{r["Centro"]}{r["Funcao"]} {r["ContaOrigem"]} {r["Natureza"]} {r["ValorOrigem"]} {r["Lote"]}").ToList();
            Assert.Equal(new[]
            {
                "F 6421  D 1500 1", "A 91 6421 D 1500 1", "F 6421  D 800 2", "F 6381  C 50 3", "F 2781  D 50 4",
                "F 2311  C 2300 5", "O C1 6421 D 1500 1", "O C2 6421 D 800 2", "C F1 6421 D 1500 1"
            }, lines);
            Assert.Equal(new[] { "True", "False" }, engine.Motor.ConsultaDataTable("SELECT Rascunho FROM DocumentosContabilidade").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        /// <summary>
        /// Each case sets the status and body a one-shot listener returns, and the message
        /// expected. A JSON message field is used, other text passes as is, and an empty body gives
        /// a fixed message per status.
        /// </summary>
        [Theory]
        [InlineData(400, "{\"message\":\"Empresa inválida.\"}", "Empresa inválida.")]
        [InlineData(400, "not json", "not json")]
        [InlineData(400, "", "Pedido inválido.")]
        [InlineData(403, "", "O acesso ao recurso ou entidade foi negado.")]
        [InlineData(404, "", "Ocorreu ao erro ao aceder ao recurso ou entidade e já não estará disponivel.")]
        [InlineData(500, "", "Ocorreu um erro interno ao serviço. Tente mais tarde.")]
        public void FailedCalls_GiveTheirMessages(int status, string body, string message)
        {
            // A saved token valid for an hour skips the device sign-in, so the first request goes
            // straight to this listener.
            Settings.Default.Token = new TokenResponse { AccessToken = "t", ExpiresIn = 3600 };
            using (var listener = new HttpListener())
            {
                var address = $"http://127.0.0.1:{FreePort.Next()}/";
                listener.Prefixes.Add(address);
                listener.Start();
                // BeginGetContext is called once, so only the first request gets this status and
                // body.
                listener.BeginGetContext(r =>
                {
                    var context = listener.EndGetContext(r);
                    var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }, null);

                var engine = new CloudEngine(window, address, address);
                Assert.Equal(message, Assert.Throws<HttpRequestException>(() => Pump(() => engine.GetSubscriptionsAsync())).Message);
            }
        }
    }
}
