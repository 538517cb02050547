/*
 * Connects to an ERP platform, signs a user in and lists the companies that user may open for the
 * application. It then serves each company through one cached company engine. Initialize, run
 * first, decides whether the assembly resolver stays active and where it looks. ValidateLogin must
 * come before GetCompanies and before any company call, since it opens Plataforma and sets the
 * UserName and Password used to open company engines. GetEmployees compares, for each matching
 * payroll run, the stored total of a set of earning codes with the total after the earnings are
 * filled again. InsertEarning writes a monthly earning line.
 */
using ErpBS100;
using Drarotro.Entities;
using Drarotro.Helpers;
using StdBE100;
using StdPlatBS100;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UpgradeHelpers.DB;
using static Drarotro.Helpers.Enums;
using static StdBE100.StdBETipos;

namespace Drarotro.Engines
{
    /// <summary>
    /// Engine agregador de módulos no processo para o Drarotro Executive v10.x.
    /// </summary>
    public class EngineV10 : EngineBase, IDisposable
    {
        /// <summary>
        /// Controlador da 'StdPlatBS100'.
        /// </summary>
        private StdPlatBS Plataforma;

        /// <summary>
        /// Company engines keyed by the upper-cased, trimmed company code; filled lazily by MotorLE
        /// and closed in Dispose.
        /// </summary>
        private Dictionary<string, ErpBS> CollMotor = new Dictionary<string, ErpBS>();

        public EngineV10()
        {
            //necessario para o nugetpack carregar dlls da pasta correcta
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.AssemblyResolveHandler);
        }

        public override bool Initialize(LinhaProdutos line, string instance, int version)
        {
            // The base call runs first so Line, Instance and version state are set before this
            // engine uses them.
            base.Initialize(line, instance, version);

            // Se for executado na versão 10.1 remover handler
            if (version == 101)
            {
                // For version 101 no lookup in the install folder is wanted, so the handler added
                // in the constructor is detached; a new delegate over the same instance method
                // still matches the registered one.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(this.AssemblyResolveHandler);
            }
            else
            {
                //passagem do caminho para o motor...
                this.ErpInstallPath = ProductHelper.GetErpInstallFolder(version, line, instance);
            }

            // Returns true for every version; failures of the install folder lookup surface as
            // exceptions from the helper.
            return true;
        }

        /// <summary>
        /// Called by the runtime when it fails to find an assembly; returning null lets the normal
        /// load failure go on.
        /// </summary>
        private Assembly AssemblyResolveHandler(object sender, System.ResolveEventArgs args)
        {
            AssemblyName reference = new AssemblyName(args.Name);
            // A request for "Foo, Version=…, Culture=neutral" is looked for as Foo.dll directly
            // under ErpInstallPath.
            string assemblyPath = Path.Combine(this.ErpInstallPath, reference.Name + ".dll");

            Trace.TraceInformation($"Attempting to load { reference } from  { this.ErpInstallPath }...");

            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            else
            {
                // Satellite resource assemblies carry a culture, so they get a second try in a
                // culture subfolder.
                if (!String.IsNullOrWhiteSpace(reference.CultureName))
                {
                    // For culture pt-PT this looks in ErpInstallPath\pt, the parent culture's
                    // folder, not in a pt-PT folder.
                    assemblyPath = Path.Combine(this.ErpInstallPath, reference.CultureInfo?.Parent?.Name ?? reference.CultureInfo.Name, reference.Name + ".dll");

                    if (File.Exists(assemblyPath))
                    {
                        return Assembly.LoadFrom(assemblyPath);
                    }
                    else
                    {
                        Trace.TraceWarning("Could not find assembly " + reference + ".");
                    }
                }
                else
                {
                    Trace.TraceWarning("Could not find assembly " + reference + ".");
                }
            }

            return null;
        }

        /// <summary>
        /// Lazy iterator: the registry is queried only as the caller enumerates the results.
        /// </summary>
        public static IEnumerable<DtoProduct> GetSupportedProducts()
        {
            // Once any 10.1 install is found, no 10.0 product is returned at all.
            bool has1010 = false;

            // Check 10.1
            if (RegistryHelper.DrarotroInstancesV1010(LinhaProdutos.lpEmpresarial) != null)
            {
                has1010 = true;

                // Executive is checked before Professional, so at most one 10.1 product is yielded
                // even if both are installed.
                yield return new DtoProduct
                {
                    Linha = "10.1",
                    Versao = 101,
                    DescricaoVersao = "Drarotro Executive 10.10",
                    LinhaProduto = LinhaProdutos.lpEmpresarial,
                    Engine = typeof(EngineV10)
                };
            }
            else if (RegistryHelper.DrarotroInstancesV1010(LinhaProdutos.lpProfissional) != null)
            {
                has1010 = true;

                yield return new DtoProduct
                {
                    Linha = "10.1",
                    Versao = 101,
                    DescricaoVersao = "Drarotro Professional 10.10",
                    LinhaProduto = LinhaProdutos.lpProfissional,
                    Engine = typeof(EngineV10)
                };
            }


            // If no 10.1 installed retreive 10.0 version
            if (!has1010)
            {
                // Without 10.1, up to three 10.0 products can be yielded, one per installed
                // product line.
                if (RegistryHelper.DrarotroInstances(100, LinhaProdutos.lpEmpresarial) != null)
                {
                    yield return new DtoProduct
                    {
                        Linha = "100.0",
                        Versao = 100,
                        DescricaoVersao = "Drarotro Executive 10.00",
                        LinhaProduto = LinhaProdutos.lpEmpresarial,
                        Engine = typeof(EngineV10)
                    };
                }

                if (RegistryHelper.DrarotroInstances(100, LinhaProdutos.lpProfissional) != null)
                {
                    yield return new DtoProduct
                    {
                        Linha = "100.1",
                        Versao = 100,
                        DescricaoVersao = "Drarotro Professional 10.00",
                        LinhaProduto = LinhaProdutos.lpProfissional,
                        Engine = typeof(EngineV10)
                    };
                }

                if (RegistryHelper.DrarotroInstances(100, LinhaProdutos.lpPublic) != null)
                {
                    yield return new DtoProduct
                    {
                        Linha = "100.1",
                        Versao = 100,
                        DescricaoVersao = "Drarotro Public Services 10.00",
                        LinhaProduto = LinhaProdutos.lpPublic,
                        Engine = typeof(EngineV10)
                    };
                }
            }
        }

        /// <summary>
        /// Fills the fields that MotorLE later uses to open companies; they are set at once and
        /// overwritten on success with the resolved login.
        /// </summary>
        public override ErpUser ValidateLogin(string user, string pwd, bool WinAuth)
        {
            UserName = user;
            Password = pwd;

            Plataforma = new StdPlatBS100.StdPlatBS();

            // Licence settings for opening the platform under the "RHP" application with the given
            // credentials and instance.
            StdBSConfApl Licence = new StdBSConfApl
            {
                AbvtApl = "RHP",
                NomeAplicacao = "Human Resources",
                Utilizador = user,
                PwdUtilizador = pwd,
                Instancia = this.Instance,
                AutenticacaoWindows = WinAuth
            };

            try
            {
                Trace.TraceInformation("A aceder à plataforma...");

                // Line is turned into the platform type through the Enums helper before the
                // platform is opened.
                EnumTipoPlataforma enumTipoPlataforma = (EnumTipoPlataforma)Enums.ToIntPlatFormType(Line);
                Plataforma.AbrePlataforma(enumTipoPlataforma, Licence);
                // AbrePlataforma can return without opening, so the flag is checked and turned
                // into an exception.
                if (!Plataforma.Inicializada)
                {
                    throw new Exception("Plataforma não inicializada.");
                }

                Trace.TraceInformation("Tipo de Ambiente = {0}", Plataforma.Contexto.TipoAmbiente);
                Trace.TraceInformation("Plataforma OK.");

                Trace.TraceInformation("Verificação de utilizador.");

                if (WinAuth)
                {
                    // With Windows authentication the Windows user is mapped to its DRAROTRO
                    // login. That login's stored password is decrypted so Login receives the plain
                    // value.
                    StdBELoginDrarotro login = Plataforma.Administrador.NovoMotorAdm.Utilizadores.DaLoginDrarotro(user);

                    if (login is null)
                    {
                        throw new Exception("Não existe utilizador DRAROTRO associado ao utilizador atual.");
                    }

                    // From here on the mapped login name and its decrypted password stand in for
                    // what the caller passed.
                    user = login.Utilizador;
                    pwd = login.Password;
                    pwd = Plataforma.Criptografia.Descripta(pwd, 20);
                }

                // Each login result other than OK becomes an exception with a Portuguese message;
                // any status not listed is reported as a user that does not exist.
                switch (Plataforma.Administrador.MotorAdm.Utilizadores.Login(user, pwd, false))
                {
                    case AdmEngine100.clsUtilizadores.EnumLogin.OK:
                        // On success the resolved credentials are kept, so later company opens use
                        // the mapped login.
                        UserName = user;
                        Password = pwd;
                        return new ErpUser { Login = user, Pwd = pwd };

                    case AdmEngine100.clsUtilizadores.EnumLogin.UTILIZADOR_DESATIVADO:
                        throw new Exception("Utilizador desativado.");

                    case AdmEngine100.clsUtilizadores.EnumLogin.PASSWORD_INVALIDA:
                        throw new Exception("Password inválida.");

                    default:
                        throw new Exception("Utilizador inexistente.");
                }

            }
            catch (Exception ex)
            {
                // Every failure in this method, including the ones thrown above, is logged once
                // and passed on to the caller.
                Trace.TraceError("Erro ao ligar ao ERP DRAROTRO: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns only companies that both belong to the user and are enabled for the "RHP"
        /// application.
        /// </summary>
        public override IEnumerable<Company> GetCompanies()
        {
            // Caches category descriptions for this call only, so each category code is looked up
            // once.
            Dictionary<string, string> CollCategorias = new Dictionary<string, string>();

            List<Company> Empresas = new List<Company>();

            try
            {
                var coll = Plataforma.Administrador.NovoMotorAdm.Empresas.ListaEmpresasUtilizador(UserName, false).Cast<AdmBE100.AdmBEEmpresa>();
                var listaApl = Plataforma.Administrador.NovoMotorAdm.Empresas.ListaEmpresasAplicacao("RHP", false).Cast<AdmBE100.AdmBEEmpresa>();

                foreach (var emp in coll.Where(e => listaApl.Any(i => i.Identificador == e.Identificador)))
                {
                    // Only companies whose head office is national or in the EU are listed; other
                    // locations fall through the switch.
                    switch (emp.IFLocalizacaoSede)
                    {
                        case AdmBE100.AdmBETipos.EnumIFLocalizacaoSede.SedeNacional:
                        case AdmBE100.AdmBETipos.EnumIFLocalizacaoSede.SedeCE:
                            // Stays empty when the company has no category code. If the code is
                            // set but not cached, TryGetValue resets it to null, and it stays null
                            // when the category lookup returns nothing.
                            string Categoria = string.Empty;

                            if (!string.IsNullOrWhiteSpace(emp.Categoria) && !CollCategorias.TryGetValue(emp.Categoria, out Categoria))
                            {
                                var categoriaEmpresa = Plataforma.Administrador.NovoMotorAdm.CategoriasEmpresas.Edita(emp.Categoria);

                                if (categoriaEmpresa != null)
                                {
                                    Categoria = categoriaEmpresa.Descricao;
                                    CollCategorias.Add(emp.Categoria, Categoria);
                                }
                            }

                            Company newClient = new Company()
                            {
                                Codigo = emp.Identificador,
                                Descricao = emp.IDNome,
                                Categoria = Categoria
                            };

                            Empresas.Add(newClient);
                            break;
                    }
                }

                return Empresas;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erro ao carregar empresas: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Opens a company engine on first use and returns the cached one after; " abc " and "ABC"
        /// share one engine.
        /// </summary>
        private ErpBS100.IErpBS MotorLE(string empresa)
        {
            empresa = empresa.ToUpper().Trim();
            if (CollMotor.TryGetValue(empresa, out ErpBS Motor))
            {
                return Motor;
            }
            else
            {
                Motor = new ErpBS100.ErpBS();
                // Opens the company with the credentials stored by ValidateLogin and the current
                // Instance.
                Motor.AbreEmpresaTrabalho(Drarotro.Helpers.Enums.ToIntPlatFormType(Line), empresa, this.UserName, this.Password, null, Instance, true);

                CollMotor.Add(empresa, Motor);
                return Motor;
            }
        }

        /// <summary>
        /// Runs the query on the company's data access object and returns the result as a table.
        /// </summary>
        public override DataTable GetData(Company company, string query)
        {
            return MotorLE(company.Codigo).DSO.ConsultaDataTable(query);
        }

        public override void UpdateData(Company company, string query)
        {
            MotorLE(company.Codigo).DSO.ExecuteSQL(query);
        }

        /// <summary>
        /// Runs the statement on the company's raw connection and returns the number of affected
        /// rows.
        /// </summary>
        public override int UpdateDataEx(Company company, string query)
        {
            var connection = MotorLE(company.Codigo).DSO.BDAPL;
            var command = connection.CreateCommand();
            DbConnectionHelper.ResetCommandTimeOut(command);
            command.CommandText = query;
            // Enlists the command in the transaction tracked by TransactionManager, so it commits
            // or rolls back with it.
            TransactionManager.SetCommandTransaction(command);

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Transactions are per company engine: begin, commit and rollback must use the same
        /// Company.
        /// </summary>
        public override void BeginTransaction(Company company)
        {
            MotorLE(company.Codigo).IniciaTransaccao();
        }

        public override void RollBackTransaction(Company company)
        {
            MotorLE(company.Codigo).DesfazTransaccao();
        }

        public override void CommitTransaction(Company company)
        {
            MotorLE(company.Codigo).TerminaTransaccao();
        }

        /// <summary>
        /// Returns one row per employee and payroll run whose movements hit the earning codes
        /// within the month range. Each row carries the old and new totals and is preselected when
        /// Diferenca is positive.
        /// </summary>
        public override IEnumerable<Employee> GetEmployees(Company company, DateTime periodoInicial, DateTime periodoFinal, System.ComponentModel.ProgressChangedEventHandler progressHandler, System.ComponentModel.CancelEventArgs cancelArgs)
        {
            string query = @"
SELECT DISTINCT Funcionario = F.Codigo, F.Nome, NumProc, F.Periodo, Mes = M.MesFiscal
    , Estabelecimento = E.Nome
    , Categoria = C.Descricao
    , Departamento = D.Descricao
    , TipoPessoal = TP.Descricao
FROM Funcionarios F
	 CROSS JOIN ParametrosRHP P
	 INNER JOIN Instrumentos I ON F.Instrumento = I.Instrumento
	 INNER JOIN MovimentosFuncionarios M ON M.Funcionario = F.Codigo AND M.CodMov IN ('{0}')
     LEFT JOIN Estabelecimentos E ON F.CodEstabelecimento = E.Estabelecimento
     LEFT JOIN Categorias C ON F.Categoria = C.Categoria
     LEFT JOIN Departamentos D ON F.CodDepartamento = D.Departamento
     LEFT JOIN TiposPessoal TP ON F.TipoPessoal = TP.Tipo
WHERE P.CalculaAbonoFamilia = 1 AND NULLIF(P.CodAbonoFamilia,'') IS NOT NULL
	AND I.CalculaAbonoFamilia = 1
	AND  M.Ano * 100 + M.MesFiscal BETWEEN {1} AND {2}
ORDER  BY F.Codigo
";
            // The same engine serves the query and the payroll edits below.
            var factory = MotorLE(company.Codigo);
            var param = factory.RecursosHumanos.Params;

            // The six earning codes that make up the compared total; they fill the IN list and
            // filter the earnings summed below.
            var rems = new[] { param.CodAbonoFamilia, param.CodMajNFilhos, param.CodBonifDef, param.CodSubVitalicio, param.CodTerceiraPessoa, param.CodMonoParental };
            // Codes go in as a quoted list with single quotes doubled and null as empty; months
            // become yyyymm, so March 2025 is 202503.
            query = string.Format(query, string.Join("','", rems.Select(r => (r ?? string.Empty).Replace("'", "''"))), $"{periodoInicial.Year * 100 + periodoInicial.Month}", $"{periodoFinal.Year * 100 + periodoFinal.Month}");

            // With no rows the loop is skipped, so count zero never reaches the progress division.
            var colVals = GetData<Employee>(company, query).ToList();
            int count = colVals.Count;
            float i = 0;

            foreach (var val in colVals)
            {
                // Cancellation is checked before each row and ends the method with
                // OperationCanceledException.
                if (cancelArgs.Cancel)
                {
                    throw new OperationCanceledException();
                }

                // Progress grows by 100/count per row; with 4 rows it reports 25, 50, 75 and 100.
                progressHandler?.Invoke(this, new ProgressChangedEventArgs((int)(i += 100f / count), $"{val.Funcionario}/{val.NomeMes}"));

                // Valor antigo
                var proc = factory.RecursosHumanos.Processamento.Edita(val.NumProc);
                // The stored total of the listed codes, rounded to two decimals.
                val.ValorAnt = Math.Round(proc.Remuneracoes.Where(r => rems.Contains(r.Codigo)).Sum(r => r.Valor), 2);

                // Valor novo
                proc.Remuneracoes.Clear();
                // Filling related data with PPDRem rebuilds the earnings list that was just
                // cleared; proc is edited in memory only, as no save call is made on it here.
                factory.RecursosHumanos.Processamento.PreencheDadosRelacionados(proc, RhpBE100.RhpBETipos.PreencheDadosProcessamento.PPDRem);
                val.ValorNovo = Math.Round(proc.Remuneracoes.Where(r => rems.Contains(r.Codigo)).Sum(r => r.Valor), 2);

                // Only rows whose Diferenca is positive start out selected.
                val.Selected = val.Diferenca > 0;
            }

            return colVals;
        }

        /// <summary>
        /// Writes one monthly earning change for the employee and month through the company engine.
        /// </summary>
        public override void InsertEarning(Company company, string funcionario, string periodo, string codMod, double valor, int mes, string observacoes)
        {
            var motor = MotorLE(company.Codigo);

            // The year is fixed at 2025. Quantity 1 with unit value equal to value keeps the line
            // total equal to valor, in the company's base currency and with the normal pay type.
            var earning = new RhpBE100.RhpBEAltMensaisRemuneracao
            {
                Ano = 2025,
                EmModoEdicao = false,
                Funcionario = funcionario,
                Mes = (byte)mes,
                Moeda = motor.Contexto.MoedaBase,
                Observacoes = observacoes,
                Quantidade = 1,
                ValorUnitario = valor,
                Valor = valor,
                Remuneracao = codMod,
                TipoVencimento = (byte)RhpBE100.RhpBETipos.EnumTipoVencimento.tvNormal,
                Periodo = periodo
            };

            // Actualiza saves the record; it joins any transaction begun with BeginTransaction on
            // this company.
            motor.RecursosHumanos.AltMensaisRemuneracoes.Actualiza(earning);
        }

        #region IDisposable Support
        /// <summary>
        /// Rolls back any transaction still open on each cached engine and closes its company.
        /// Setting CollMotor to null makes a second call do nothing, and any later
        /// MotorLE call fails with NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (CollMotor != null)
            {
                foreach (var motor in CollMotor)
                {
                    if (motor.Value.EmTransaccao())
                    {
                        motor.Value.DesfazTransaccao();
                    }

                    motor.Value.FechaEmpresaTrabalho();
                }

                CollMotor = null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the earning code from the company's HR parameters, opening the company engine if
        /// needed.
        /// </summary>
        public override string GetCodigoAbonoFamilia(Company company)
        {
            var factory = MotorLE(company.Codigo);
            var param = factory.RecursosHumanos.Params;
            return param.CodAbonoFamilia;
        }
    }
}
