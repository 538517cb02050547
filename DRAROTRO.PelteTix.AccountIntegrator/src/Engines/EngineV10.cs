/*
 * Connects to an installed 10.x ERP to find products and instances, sign a user in, list
 * companies, and turn integrator documents into accounting entries that it validates or saves.
 * GetSupportedProducts finds installs through two environment variables. Initialize or
 * GetInstances records the install folder, and GetInstances also hooks an assembly resolver to
 * that folder. ValidateLogin must run next: it opens Plataforma and stores UserName and Password,
 * which MotorLE then uses to open one company at a time on the shared Motor. Defining TRACE keeps
 * the Trace calls compiled in whatever the build symbols are, because those methods are
 * conditional on that symbol.
 */
#define TRACE

using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Diagnostics;
using DRAROTRO.PelteTix.AccountIntegrator.Entities;
using System.ComponentModel;
using System.Collections.Generic;
using CblBE100;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Helpers;
using ErpBS100;
using AdmBE100;
using Drarotro.Platform.Runtime;
using StdPlatBS100;
using System.Reflection;

namespace DRAROTRO.PelteTix.AccountIntegrator.Engines
{
    class EngineV10 : EngineBase
    {
        #region Variáveis

        /// <summary>
        /// Built in ValidateLogin from the caller's user, password, instance and
        /// Windows-authentication flag, then handed to AbrePlataforma to open the platform for the
        /// accounting application.
        /// </summary>
        private StdBSConfApl confApl = null;
        private StdBE100.StdBETransaccao transaccao = null;

        #endregion Variáveis

        /// <summary>
        /// Folder that AssemblyResolveHandler searches. Initialize and GetInstances both set it
        /// from the product's Location.
        /// </summary>
        public string ErpInstallPath { get; private set; }
        
        public EngineV10() { }

        /// <summary>
        /// Only records the install folder after the base setup. It returns true whatever the base
        /// call did.
        /// </summary>
        public override bool Initialize(DtoProduct product, string instance)
        {
            base.Initialize(product, instance);

            this.ErpInstallPath = product.Location;

            return true;
        }

        /// <summary>
        /// Returns Motor with the requested company open, reusing it only when that same company is
        /// already open. Example: a call with "A" then one with "B" closes A and opens B, so a
        /// later call with "A" closes B and opens A again. Opening uses the stored UserName and
        /// Password, so ValidateLogin must have run first.
        /// </summary>
        private ErpBS MotorLE(string empresa)
        {
            if (Motor != null)
            {
                // Já foi iniciado o Motor, verificar se a empresa de trabalho é a que queremos
                if (Motor.Contexto.CodEmp == empresa && Motor.Contexto.EmpresaAberta)
                    return Motor;

                // Closes the current company before another is opened on the same engine.
                Motor.FechaEmpresaTrabalho();
            }
            else 
            {
                Motor = new ErpBS();
            }

            // inicializa a empresa de trabalho
            Motor.AbreEmpresaTrabalho((StdBE100.StdBETipos.EnumTipoPlataforma)this.Product.LinhaProduto.ToIntPlatFormType(), empresa, this.UserName, this.Password, null, this.Instance, true); // Como correr o motor de gravação em modo de Personalização

            return this.Motor;
        }

        /// <summary>
        /// Runs when the runtime cannot find an assembly. It first tries "&lt;install
        /// folder&gt;\&lt;name&gt;.dll". For a culture-specific assembly it then tries a subfolder
        /// named after the parent culture; for "pt-PT" that is "pt". For a neutral culture such as
        /// "pt", the parent is the invariant culture, whose name is empty, so the path collapses
        /// back to the install folder. Returning null leaves the load failing as it would without
        /// the handler.
        /// </summary>
        private Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            AssemblyName name = new AssemblyName(args.Name);
            string assemblyFilePath = Path.Combine(this.ErpInstallPath, name.Name + ".dll");

            Trace.TraceInformation("Attempting to load " + name + " from  " + this.ErpInstallPath + "...");

            if (File.Exists(assemblyFilePath)) return Assembly.LoadFrom(assemblyFilePath);

            // A non-empty culture name marks a satellite resource assembly, which is kept in a
            // culture subfolder.
            if (!string.IsNullOrWhiteSpace(name.CultureName))
            {
                assemblyFilePath = Path.Combine(this.ErpInstallPath, name.CultureInfo?.Parent?.Name ?? name.CultureInfo.Name, name.Name + ".dll");

                if (File.Exists(assemblyFilePath))
                    return Assembly.LoadFrom(assemblyFilePath);

                Trace.TraceWarning("Could not find assembly " + name + ".");
            }
            else
            {
                Trace.TraceWarning("Could not find assembly " + name + ".");
            }

            return null;
        }

        /// <summary>
        /// Adds one product per environment variable that names an existing folder: Business from
        /// PERCURSOSGE100 and Professional from PERCURSOSGP100. It may return both, one, or an
        /// empty list. Each product points back to this same engine instance.
        /// </summary>
        public override List<DtoProduct> GetSupportedProducts()
        {
            List<DtoProduct> retValue = new List<DtoProduct>();

            string percursosGE100 = Environment.GetEnvironmentVariable("PERCURSOSGE100");
            if (!string.IsNullOrWhiteSpace(percursosGE100))
            {
                // Confirmar se o caminho 'percursosGE100' existe
                if (Directory.Exists(percursosGE100))
                {
                    DtoProduct dtoEmpresarial = new DtoProduct { Linha = "10.1", Versao = 101, DescricaoVersao = "Drarotro Executive 10.10", LinhaProduto = Helpers.Enums.LinhaProdutos.lpEmpresarial, Engine = this, Location = percursosGE100 };
                    retValue.Add(dtoEmpresarial);
                }
            }

            string percursosGP100 = Environment.GetEnvironmentVariable("PERCURSOSGP100");
            if (!string.IsNullOrWhiteSpace(percursosGP100))
            {
                // Confirmar se o caminho 'percursosGP100' existe
                if (Directory.Exists(percursosGP100))
                {
                    DtoProduct dtoProfissional = new DtoProduct { Linha = "10.1", Versao = 101, DescricaoVersao = "Drarotro Professional 10.10", LinhaProduto = Helpers.Enums.LinhaProdutos.lpProfissional, Engine = this, Location = percursosGP100 };
                    retValue.Add(dtoProfissional);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Sets the install folder and the resolver before GetInstancesInternal runs. Any assembly
        /// that the runtime cannot find during that call is then looked up in the install folder.
        /// </summary>
        public override string[] GetInstances(DtoProduct product)
        {
            this.ErpInstallPath = product.Location;

            // Removed first, so repeated calls keep a single handler; a new delegate instance
            // removes the registered one because delegates compare equal by target and method.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);

            return GetInstancesInternal(product);
        }

        private string[] GetInstancesInternal(DtoProduct product)
        {
            // Points the runtime configuration at the product's folder before its platform
            // instances are read.
            RuntimeConfiguration.ConfigurationFolder = product.Location;

            if (product.LinhaProduto == Helpers.Enums.LinhaProdutos.lpProfissional)
                return RuntimeConfiguration.Platform(RuntimeConfiguration.EnumPlatformType.Professional).Instances.Select(l => l.Name).ToArray();

            if (product.LinhaProduto == Helpers.Enums.LinhaProdutos.lpEmpresarial)
                return RuntimeConfiguration.Platform(RuntimeConfiguration.EnumPlatformType.Business).Instances.Select(l => l.Name).ToArray();

            // Any product line other than Professional or Business gives null rather than an empty
            // array.
            return null;
        }

        /// <summary>
        /// Opens a new platform object on every call and then checks the credentials. Under Windows
        /// authentication, the ERP login linked to the given user replaces the user and password
        /// before the check. Every failure, including a platform that did not open, is logged and
        /// then rethrown to the caller.
        /// </summary>
        public override ErpUser ValidateLogin(string user, string pwd, bool WinAuth)
        {
            // Stored before anything is checked, so after a failed login these still hold the
            // caller's input.
            this.UserName = user;
            this.Password = pwd;

            this.Plataforma = new StdPlatBS();
            this.transaccao = new StdBE100.StdBETransaccao();

            this.confApl = new StdBSConfApl
            {
                AbvtApl = "CBL", //Contabilidade
                NomeAplicacao = "Contabilidade",
                Utilizador = user,
                PwdUtilizador = pwd,
                Instancia = this.Instance,
                AutenticacaoWindows = WinAuth
            };

            try
            {
                Trace.TraceInformation("A aceder à plataforma...");

                var tipoPlataforma = (StdBE100.StdBETipos.EnumTipoPlataforma)Product.LinhaProduto.ToIntPlatFormType();

                Plataforma.AbrePlataforma(tipoPlataforma, this.confApl);

                // A platform that reports itself as not initialised is turned into an exception,
                // which the catch below logs.
                if (!Plataforma.Inicializada)
                    throw new Exception("Plataforma não inicializada.");

                Trace.TraceInformation("Tipo de Ambiente = {0}", this.Plataforma.Contexto.TipoAmbiente);
                Trace.TraceInformation("Plataforma OK.");

                Trace.TraceInformation("Verificação de utilizador.");

                // Se o login é com DRAROTRO Apenas
                if (WinAuth)
                {
                    StdBELoginDrarotro LoginDrarotro = this.Plataforma.Administrador.NovoMotorAdm.Utilizadores.DaLoginDrarotro(user);
                    if (LoginDrarotro == null)
                        throw new Exception("Não existe utilizador DRAROTRO associado ao utilizador atual.");

                    user = LoginDrarotro.Utilizador;
                    pwd = LoginDrarotro.Password;
                    // The linked login's stored password is decrypted by the platform before it is
                    // passed to Login.
                    pwd = this.Plataforma.Criptografia.Descripta(pwd, 20);
                }

                // On success the stored credentials are replaced with the ones that passed, which
                // under Windows authentication are the linked DRAROTRO user's.
                switch (Plataforma.Administrador.MotorAdm.Utilizadores.Login(user, pwd, false))
                {
                    case AdmEngine100.clsUtilizadores.EnumLogin.ELogin_OK:
                        this.UserName = user;
                        this.Password = pwd;
                        return new ErpUser { Login = user, Pwd = pwd };
                    case AdmEngine100.clsUtilizadores.EnumLogin.ELogin_Desativado: throw new Exception("Utilizador desativado.");
                    case AdmEngine100.clsUtilizadores.EnumLogin.ELogin_PwdErrada: throw new Exception("Password inválida.");
                    // Any other login result, not only a missing user, ends up in this branch.
                    default: throw new Exception("Utilizador inexistente.");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erro ao ligar ao ERP DRAROTRO: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the companies the user can access that also appear in the list for application
        /// code "RHP", with each category shown by its description. Progress is reported at 0, 20
        /// and 30, then rises to 100 across the loop. Cancellation stops the work and returns the
        /// companies gathered so far. Any other error is logged and rethrown.
        /// </summary>
        public override IEnumerable<Company> GetCompanies(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs)
        {
            // Caches category code to description so that each category is read from the ERP at
            // most once when a record is found.
            Dictionary<string, string> dCategorias = new Dictionary<string, string>();

            List<Company> retValue = new List<Company>();

            try
            {
                progress(this, new ProgressChangedEventArgs(0, "A enumerar empresas do utilizador."));

                var empAccess = Plataforma.Administrador.NovoMotorAdm.Empresas.ListaEmpresasUtilizador(UserName, false).Cast<AdmBEEmpresa>();

                if (cancelArgs.Cancel)
                    throw new OperationCanceledException();

                progress(this, new ProgressChangedEventArgs(20, "A enumerar empresas com módulo de Contabilidade."));

                var empRH = Plataforma.Administrador.NovoMotorAdm.Empresas.ListaEmpresasAplicacao("RHP", false).Cast<AdmBEEmpresa>();

                progress(this, new ProgressChangedEventArgs(30, "A construir lista de empresas."));

                if (cancelArgs.Cancel)
                    throw new OperationCanceledException();

                // If there are no companies the loop never runs, so the division by total below
                // never sees zero.
                int total = empAccess.Count();
                int curPos = 0;

                foreach (AdmBEEmpresa empresa in empAccess)
                {
                    // Walks the whole RHP list again for each accessible company.
                    if (empRH.Any(i => i.Identificador == empresa.Identificador))
                    {
                        string sCatEmp = string.Empty;
                        // When the cache has no entry, TryGetValue sets sCatEmp to null. If Edita
                        // then finds no category, the company keeps a null Categoria, nothing is
                        // cached, and the lookup repeats for the next company with that code. An
                        // empty code keeps the empty string.
                        if (!string.IsNullOrWhiteSpace(empresa.Categoria) && !dCategorias.TryGetValue(empresa.Categoria, out sCatEmp))
                        {
                            AdmBECategoriaEmpresa cat = Plataforma.Administrador.NovoMotorAdm.CategoriasEmpresas.Edita(empresa.Categoria);
                            if (cat != null)
                            {
                                sCatEmp = cat.Descricao;
                                dCategorias.Add(empresa.Categoria, sCatEmp);
                            }
                        }

                        Company company = new Company { Codigo = empresa.Identificador, Descricao = empresa.IDNome, Categoria = sCatEmp };
                        retValue.Add(company);
                    }

                    curPos++;

                    // Integer division spreads the remaining 70 points over the companies.
                    // Example: with total 4 the steps are 47, 65, 82 and 100.
                    progress(this, new ProgressChangedEventArgs(30 + (((curPos * 70) / total)), "A construir lista de empresas."));

                    if (cancelArgs.Cancel)
                        throw new OperationCanceledException();
                }

                return retValue;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not an error here: the partial list goes back to the caller.
                return retValue;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erro ao carregar empresas: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the open platform's environment type, so it needs ValidateLogin to have run first.
        /// Only the two listed environment types count as public sector.
        /// </summary>
        public override bool IsPublicSector()
        {
            if (Plataforma.Contexto.TipoAmbiente == StdBE100.StdBETipos.EnumTipoAmbiente.AmbientePSSregEmpresaHibrido ||
                Plataforma.Contexto.TipoAmbiente == StdBE100.StdBETipos.EnumTipoAmbiente.AmbientePublicoStandard)
                return true;

            return false;
        }

        /// <summary>
        /// Opens the company, reads the first row of its Versao table, drops a leading "PS." and
        /// compares the rest as a decimal number, not part by part. Example: "PS.7.8110" gives
        /// 7.8110, which is above 7.8108, so the version is valid; "7.81" gives 7.8100, which is
        /// below, so it is not. Parsing allows only a decimal point, so a sign, spaces or a second
        /// dot fail. An empty table or a value that cannot be parsed throws instead of returning
        /// false.
        /// </summary>
        public override bool IsVersionValid(string company)
        {
            DataTable dt = this.MotorLE(company).ConsultaDataTable("select Versao from Versao");
            if (dt.Rows.Count > 0)
            {
                string version = EngineBase.SafeType<string>(dt.Rows[0]["Versao"]);

                if (version.StartsWith("PS."))
                    version = version.Remove(0, 3);

                decimal dplVersion = 0M;
                if (decimal.TryParse(version, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out dplVersion))
                    return dplVersion > 7.8108M;
            }

            throw new Exception("Não foi possivel validar a versão da base de dados.");
        }

        public override string GetCountryKey() { return "PT"; }
        /// <summary>
        /// Column 0 of the query becomes Codigo and column 1 becomes Descricao. The progress and
        /// cancel arguments are not passed on; null goes in their place.
        /// </summary>
        public override IEnumerable<ParCodigoDescricao> GetJournals(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs) { return GetEntityData(row => new ParCodigoDescricao { Codigo = row[0].ToString(), Descricao = row[1].ToString() }, "SELECT Diario, Descricao FROM Diarios ORDER BY Diario", null, null); }
        public override IEnumerable<ParCodigoDescricao> GetDocuments(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs) { return GetEntityData(row => new ParCodigoDescricao { Codigo = row[0].ToString(), Descricao = row[1].ToString() }, "SELECT Documento, Descricao FROM DocumentosCBL ORDER BY Documento", null, null); }
        
        /// <summary>
        /// Converts the document and asks the ERP to validate it without saving. Any exception,
        /// including one raised during conversion, becomes a false result with its message in
        /// strErros. When conversion throws, docCbl stays null.
        /// </summary>
        public override bool ValidaDocumento(Parameters parameters, AccountDocument documento, out CblBEDocumento docCbl, out string strErros)
        {
            docCbl = null;
            strErros = String.Empty;

            try
            {
                docCbl = this.ConverteDocumento(parameters, documento);
                return this.MotorLE(parameters.DestCompany.Codigo).Contabilidade.Documentos.ValidaActualizacao(docCbl, ref strErros);
            }
            catch (System.Exception exc)
            {
                strErros = exc.Message;
                return false;
            }
        }

        /// <summary>
        /// Converts the document again, so the saved entry gets a new IdDocOrigem that differs from
        /// any earlier validation. There is no catch here, so exceptions reach the caller. The -1
        /// set during conversion is what numDiario returns unless Actualiza replaces it.
        /// </summary>
        public override bool GravaDocumento(Parameters parameters, AccountDocument documento, bool asDraft, out int numDiario, out string strAvisos)
        {
            var docCbl = this.ConverteDocumento(parameters, documento);
            docCbl.Rascunho = asDraft;

            strAvisos = String.Empty;

             var res = MotorLE(parameters.DestCompany.Codigo).Contabilidade.Documentos.Actualiza(docCbl, ref strAvisos);

            numDiario = docCbl.NumDiario;

            return res;
        }

        /// <summary>
        /// Builds an entry in the target company for the given year, journal, document type, day
        /// and month. Journal lines with the same account, description, dimensions and nature are
        /// merged by adding their values, and groups whose total is zero are dropped. Each
        /// remaining group becomes a general line, plus one analytic, cost-centre or function line
        /// for each dimension whose key matches the configured dimension. All lines of a group
        /// share its lot number. Errors are logged and rethrown.
        /// </summary>
        private CblBEDocumento ConverteDocumento(Parameters parameters, AccountDocument documento)
        {
            var motorLE = this.MotorLE(parameters.DestCompany.Codigo);

            // Lot counter: goes up once per non-zero group and is shared by that group's dimension
            // lines.
            int lote = 0;
            
            try
            {
                string tipoLancamento = motorLE.Contabilidade.Params.TipoLancamentoBase;
                string PrefixoContasFluxo = motorLE.Contabilidade.GetParamsExercicio(parameters.Year).PrefixoContasFluxo;
                if (String.IsNullOrWhiteSpace(PrefixoContasFluxo) || PrefixoContasFluxo.IndexOf(',') >= 0 || PrefixoContasFluxo.IndexOf(';') >= 0)
                    PrefixoContasFluxo = "1";

                // Creates a new empty entry for the year; the base entry type is passed by
                // reference.
                CblBEDocumento document = motorLE.Contabilidade.Documentos.Insere(parameters.Year, String.Empty, ref tipoLancamento);
                document.Diario = parameters.Diario;
                document.NumDiario = -1;
                document.Doc = parameters.TipoDocumento;
                document.NumDoc = -1;

                document.Dia = parameters.Day;
                document.Mes = parameters.Month;

                // Ajuste de ano contabilistico erpBSO nao aceita de framework
                document.Ano = Plataforma.FuncoesGlobais.DaAnoContabilistico(parameters.DestCompany.Codigo, parameters.Month, document.Ano);

                document.Descricao = documento.Remarks;
                document.Modulo = "L"; // Lançamentos de Contabilidade
                document.Moeda = motorLE.Contexto.MoedaBase;
                // A new GUID on every conversion links the entry to this one conversion.
                document.IdDocOrigem = Plataforma.FuncoesGlobais.CriaGuid(true);

                // Nature is part of the key, so debits and credits to one account stay separate.
                // Example: two debit lines of 100 and 50 with matching account, description and
                // dimensions become one line of 150. Dimensions are compared with their own
                // Equals.
                foreach (var linhaAgrupada in
                        (from linha in documento.JournalLines
                         group linha by new { linha.GLAccount, linha.Description, linha.Dimensions, linha.Natureza } into grp
                         select new { grp.Key.GLAccount, grp.Key.Description, grp.Key.Dimensions, grp.Key.Natureza, valor = grp.Sum(linha => linha.Valor) }))
                {
                    // A group whose values cancel out, for example 100 and -100, gets no line of
                    // any kind and uses no lot number.
                    if (linhaAgrupada.valor != decimal.Zero)
                    {
                        var gLAccount = new CblBELinhaDocGeral
                        {
                            ID = Plataforma.FuncoesGlobais.CriaGuid(true),
                            Conta = linhaAgrupada.GLAccount.Trim(),
                            Descricao = linhaAgrupada.Description,
                            Lote = ++lote,
                            Natureza = linhaAgrupada.Natureza,
                            ValorOrigem = linhaAgrupada.valor,
                            CambioOrigem = motorLE.Contexto.MBaseCambioCompra,
                            Cambio = motorLE.Contexto.MBaseCambioCompra,
                            CambioMAlt = motorLE.Contexto.MAltCambioCompra,
                            Moeda = motorLE.Contexto.MoedaBase,
                            TipoLinha = "F"
                        };

                        document.LinhasGeral.Insere(gLAccount);

                        // Without dimensions the group produces only its general line.
                        if (linhaAgrupada.Dimensions != null)
                        {
                            // Analítica
                            if (!String.IsNullOrWhiteSpace(parameters.DimensaoAnalitica))
                            {
                                // Each dimension entry with the analytic key adds a line carrying
                                // the full amount. Two entries with that key therefore add two
                                // full-amount lines.
                                foreach (var dimension in linhaAgrupada.Dimensions.Where(a => a.Key == parameters.DimensaoAnalitica))
                                {
                                    // Copies amount, nature, rates, currency and lot from the
                                    // general line. The dimension value becomes the account, and
                                    // ContaOrigem ties it back to the general account.
                                    var dimAnalitica = new CblBELinhaDocGeral
                                    {
                                        ID = Plataforma.FuncoesGlobais.CriaGuid(true),
                                        Conta = dimension.Value,
                                        ContaOrigem = gLAccount.Conta,
                                        Lote = gLAccount.Lote,
                                        Natureza = gLAccount.Natureza,
                                        ValorOrigem = gLAccount.ValorOrigem,
                                        Cambio = gLAccount.Cambio,
                                        CambioOrigem = gLAccount.CambioOrigem,
                                        CambioMAlt = gLAccount.CambioMAlt,
                                        Moeda = gLAccount.Moeda,
                                        Descricao = gLAccount.Descricao,
                                        TipoLinha = "A",
                                        ReflexaoAnalitica = true
                                    };

                                    // Essencial, Carregar Primeiro a Analítica, essa faz o reset as Reflexões. 
                                    document.LinhasGeral.Insere(dimAnalitica);
                                }
                            }
                            // Centros de Custo
                            if (!String.IsNullOrWhiteSpace(parameters.DimensaoCC))
                            {
                                foreach (var dimension in linhaAgrupada.Dimensions.Where(a => a.Key == parameters.DimensaoCC))
                                {
                                    // Each matching cost-centre entry takes 100 percent of the
                                    // general line's amount.
                                    var dimCentros = new CblBELinhaDocCentros
                                    {
                                        ID = Plataforma.FuncoesGlobais.CriaGuid(true),
                                        Centro = dimension.Value,
                                        ContaOrigem = gLAccount.Conta,
                                        Lote = gLAccount.Lote,
                                        Natureza = gLAccount.Natureza,
                                        ValorOrigem = gLAccount.ValorOrigem,
                                        Cambio = gLAccount.Cambio,
                                        CambioOrigem = gLAccount.CambioOrigem,
                                        CambioMAlt = gLAccount.CambioMAlt,
                                        Moeda = gLAccount.Moeda,
                                        Descricao = gLAccount.Descricao,
                                        TipoLinha = "O",
                                        Percentagem = 100
                                    };

                                    document.LinhasCentros.Insere(dimCentros);
                                }
                            }

                            // Funções
                            if (!String.IsNullOrWhiteSpace(parameters.DimensaoFuncoes))
                            {
                                foreach (var dimension in linhaAgrupada.Dimensions.Where(a => a.Key == parameters.DimensaoFuncoes))
                                {
                                    // Each matching function entry also takes the full amount at
                                    // 100 percent.
                                    var dimFuncoes = new CblBELinhaDocFuncoes
                                    {
                                        ID = Plataforma.FuncoesGlobais.CriaGuid(true),
                                        Funcao = dimension.Value,
                                        ContaOrigem = gLAccount.Conta,
                                        Lote = gLAccount.Lote,
                                        Natureza = gLAccount.Natureza,
                                        ValorOrigem = gLAccount.ValorOrigem,
                                        Cambio = gLAccount.Cambio,
                                        CambioOrigem = gLAccount.CambioOrigem,
                                        CambioMAlt = gLAccount.CambioMAlt,
                                        Moeda = gLAccount.Moeda,
                                        Descricao = gLAccount.Descricao,
                                        TipoLinha = "C",
                                        Percentagem = 100
                                    };

                                    // Essencial, tem que ser carregado primeiro a analítica, essa faz o reset as Reflexões
                                    document.LinhasFuncoes.Insere(dimFuncoes);
                                }
                            }
                        }
                    }
                }

                // Both passes run once over the finished entry, after every line has been
                // inserted.
                motorLE.Contabilidade.Documentos.PreencheReflexoes(document, false, false, false, false, false, false, true);
                motorLE.Contabilidade.Documentos.InverteNaturezaValoresNegativos(document);

                return document;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erro ao converter o documento contabilístico: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Both checks must pass: access to the CBL application, and to the mnuIntrodMov operation
        /// of CBL in the given company.
        /// </summary>
        public override bool UserHasRequiredPermissions(string user, string empresa)
        {
            // Verificar se o utilizador tem acesso à app Contabilidade
            if (!Plataforma.Administrador.UtilizadorAcedeAplicacao(user, "CBL"))
                return false;

            // Verificar se o utilizador tem acesso à nova permissão de importação de documentos contabilisticos
            if (!Plataforma.Administrador.NovoMotorAdm.Utilizadores.AcedeOperacao(user, empresa, "CBL", "mnuIntrodMov"))
                return false;

            return true;
        }

    }
}
