// Stand-in for the ERP V10 business engine (ErpBS100, RhpBE100): it opens a company's data file
// (<CODE>.xml in the instance folder) and serves its queries, transactions, HR entities and
// accounting (Accounting.cs). One company is open at a time.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using ErpV10StandIn;
using RhpBE100;

namespace ErpBS100
{
    public interface IErpBS
    {
        ErpBSContexto Contexto { get; }

        ErpBSDSO DSO { get; }

        ErpBSRecursosHumanos RecursosHumanos { get; }

        void IniciaTransaccao();

        void DesfazTransaccao();

        void TerminaTransaccao();

        bool EmTransaccao();
    }

    public class ErpBS : IErpBS
    {
        internal CompanyData Company { get; private set; }

        public ErpBSContexto Contexto { get; } = new ErpBSContexto();

        public ErpBSDSO DSO { get; }

        public ErpBSRecursosHumanos RecursosHumanos { get; }

        public ErpBSContabilidade Contabilidade { get; }

        public ErpBS()
        {
            DSO = new ErpBSDSO(this);
            RecursosHumanos = new ErpBSRecursosHumanos(this);
            Contabilidade = new ErpBSContabilidade(this);
        }

        public void AbreEmpresaTrabalho(StdBE100.StdBETipos.EnumTipoPlataforma tipoPlataforma, string empresa, string utilizador, string password, StdBE100.StdBETransaccao transaccao, string instancia, bool modoPersonalizacao)
        {
            AbreEmpresaTrabalho((int)tipoPlataforma, empresa, utilizador, password, transaccao, instancia, modoPersonalizacao);
        }

        public void FechaEmpresaTrabalho()
        {
            Company = null;
            Contexto.EmpresaAberta = false;
        }

        public DataTable ConsultaDataTable(string sql)
        {
            return DSO.ConsultaDataTable(sql);
        }

        /// <summary>
        /// Opens the company's data after checking the user's login against the instance's
        /// platform data.
        /// </summary>
        public void AbreEmpresaTrabalho(int tipoPlataforma, string empresa, string utilizador, string password, StdBE100.StdBETransaccao transaccao, string instancia, bool modoPersonalizacao)
        {
            var folder = DataStore.InstanceFolder(tipoPlataforma, instancia);
            var login = new AdmEngine100.clsUtilizadores(DataStore.Load(Path.Combine(folder, PlatformData.FileName))).Login(utilizador, password, false);
            if (login != AdmEngine100.clsUtilizadores.EnumLogin.OK)
            {
                throw new InvalidOperationException($"Cannot open company {empresa}: {login}.");
            }
            Company = new CompanyData(Path.Combine(folder, empresa.Trim().ToUpperInvariant() + ".xml"));
            var row = DataStore.Rows(Company.Current, "Empresa").FirstOrDefault();
            Contexto.CodEmp = empresa;
            Contexto.EmpresaAberta = true;
            Contexto.MoedaBase = row == null ? "EUR" : DataStore.Text(row, "MoedaBase");
            Contexto.MBaseCambioCompra = row == null ? 1 : (decimal)DataStore.Number(row, "MBaseCambioCompra");
            Contexto.MAltCambioCompra = row == null ? 1 : (decimal)DataStore.Number(row, "MAltCambioCompra");
        }

        public void IniciaTransaccao()
        {
            Company.Begin();
            UpgradeHelpers.DB.TransactionManager.BeginTransaction(DSO.BDAPL);
        }

        public void DesfazTransaccao()
        {
            Company.Rollback();
        }

        public void TerminaTransaccao()
        {
            Company.Commit();
        }

        public bool EmTransaccao()
        {
            return Company != null && Company.InTransaction;
        }
    }

    public class ErpBSContexto
    {
        public string CodEmp { get; set; }

        public bool EmpresaAberta { get; set; }

        public string MoedaBase { get; set; }

        public decimal MBaseCambioCompra { get; set; }

        public decimal MAltCambioCompra { get; set; }
    }

    public class ErpBSDSO
    {
        private readonly ErpBS motor;

        internal ErpBSDSO(ErpBS motor)
        {
            this.motor = motor;
            BDAPL = new ErpDbConnection(motor);
        }

        public DbConnection BDAPL { get; }

        public DataTable ConsultaDataTable(string sql)
        {
            return DataStore.Query(motor.Company.Current, sql);
        }

        public void ExecuteSQL(string sql)
        {
            motor.Company.Record(sql);
        }
    }

    public class ErpBSRecursosHumanos
    {
        private readonly ErpBS motor;

        internal ErpBSRecursosHumanos(ErpBS motor)
        {
            this.motor = motor;
            Processamento = new RhpProcessamento(motor);
            AltMensaisRemuneracoes = new RhpAltMensaisRemuneracoes(motor);
        }

        public RhpBEParametros Params
        {
            get
            {
                var row = DataStore.Rows(motor.Company.Current, "ParametrosRHP").First();
                return new RhpBEParametros
                {
                    CodAbonoFamilia = DataStore.Text(row, "CodAbonoFamilia"),
                    CodMajNFilhos = DataStore.Text(row, "CodMajNFilhos"),
                    CodBonifDef = DataStore.Text(row, "CodBonifDef"),
                    CodSubVitalicio = DataStore.Text(row, "CodSubVitalicio"),
                    CodTerceiraPessoa = DataStore.Text(row, "CodTerceiraPessoa"),
                    CodMonoParental = DataStore.Text(row, "CodMonoParental")
                };
            }
        }

        public RhpProcessamento Processamento { get; }

        public RhpAltMensaisRemuneracoes AltMensaisRemuneracoes { get; }
    }

    /// <summary>
    /// A processing's pay items are the RemuneracoesProcessamento rows of its NumProc: Valor as
    /// stored, ValorRecalculado as a recalculation gives them.
    /// </summary>
    public class RhpProcessamento
    {
        private readonly ErpBS motor;

        internal RhpProcessamento(ErpBS motor)
        {
            this.motor = motor;
        }

        public RhpBEProcessamento Edita(int numProc)
        {
            var proc = new RhpBEProcessamento { NumProc = numProc };
            proc.Remuneracoes.AddRange(Items(numProc, "Valor"));
            return proc;
        }

        public void PreencheDadosRelacionados(RhpBEProcessamento processamento, RhpBETipos.PreencheDadosProcessamento dados)
        {
            processamento.Remuneracoes.AddRange(Items(processamento.NumProc, "ValorRecalculado"));
        }

        private IEnumerable<RhpBERemuneracaoProc> Items(int numProc, string valueColumn)
        {
            return DataStore.Rows(motor.Company.Current, "RemuneracoesProcessamento")
                .Where(r => (int)DataStore.Number(r, "NumProc") == numProc)
                .Select(r => new RhpBERemuneracaoProc { Codigo = DataStore.Text(r, "Codigo"), Valor = DataStore.Number(r, valueColumn) })
                .ToList();
        }
    }

    public class RhpAltMensaisRemuneracoes
    {
        private readonly ErpBS motor;

        internal RhpAltMensaisRemuneracoes(ErpBS motor)
        {
            this.motor = motor;
        }

        public void Actualiza(RhpBEAltMensaisRemuneracao alteracao)
        {
            DataStore.AddRow(motor.Company.Current, "AltMensaisRemuneracoes", typeof(RhpBEAltMensaisRemuneracao).GetProperties().ToDictionary(p => p.Name, p => p.GetValue(alteracao)));
            motor.Company.Changed();
        }
    }

    /// <summary>
    /// The company database connection: its commands record their SQL in the company data. While
    /// the company is in a transaction a command must carry that transaction, as with SQL Server.
    /// </summary>
    internal class ErpDbConnection : DbConnection
    {
        private readonly ErpBS motor;
        /// <summary>
        /// A new connection here already reports Open without any call to Open, unlike a new
        /// SqlConnection, which starts Closed. Close and Open only flip this value, and no command
        /// checks it.
        /// </summary>
        private ConnectionState state = ConnectionState.Open;

        public ErpDbConnection(ErpBS motor)
        {
            this.motor = motor;
        }

        internal ErpBS Motor => motor;

        public override string ConnectionString { get; set; } = string.Empty;

        public override string Database => "ErpV10";

        public override string DataSource => "ErpV10StandIn";

        public override string ServerVersion => "10";

        public override ConnectionState State => state;

        /// <summary>
        /// ChangeDatabase does nothing and Database keeps returning ErpV10, whereas
        /// SqlConnection.ChangeDatabase switches the connection to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }

        public override void Close() => state = ConnectionState.Closed;

        public override void Open() => state = ConnectionState.Open;

        /// <summary>
        /// The requested isolation level is ignored, and creating this transaction does not open
        /// the company's transaction. SqlConnection.BeginTransaction starts a server transaction at
        /// the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new ErpDbTransaction(this);

        protected override DbCommand CreateDbCommand() => new ErpDbCommand { Connection = this };
    }

    internal class ErpDbTransaction : DbTransaction
    {
        private readonly ErpDbConnection connection;

        public ErpDbTransaction(ErpDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Null once the company's transaction has ended, as for a finished ADO.NET transaction.
        /// </summary>
        protected override DbConnection DbConnection => connection.Motor.EmTransaccao() ? connection : null;

        /// <summary>
        /// Always reports ReadCommitted, whatever level was asked for, while a SqlTransaction
        /// reports the level it was begun with.
        /// </summary>
        public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

        public override void Commit() => connection.Motor.TerminaTransaccao();

        public override void Rollback() => connection.Motor.DesfazTransaccao();
    }

    internal class ErpDbCommand : DbCommand
    {
        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        /// <summary>
        /// Parameters, ExecuteScalar and data readers all throw NotSupportedException here, so
        /// ExecuteNonQuery is the only way to run a command, whereas SqlCommand supports all of
        /// them.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }

        public override int ExecuteNonQuery()
        {
            var motor = ((ErpDbConnection)Connection).Motor;
            if (motor.EmTransaccao() && Transaction?.Connection != Connection)
            {
                throw new InvalidOperationException("ExecuteNonQuery requires the command to have a transaction when the connection assigned to the command is in a pending local transaction.");
            }
            // None of the SQL runs. The result is the number of non-empty statements in
            // CommandText as Record counts them, not the number of rows affected that
            // SqlCommand.ExecuteNonQuery returns.
            return motor.Company.Record(CommandText);
        }

        public override object ExecuteScalar() => throw new NotSupportedException();

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw new NotSupportedException();
    }
}

namespace RhpBE100
{
    public static class RhpBETipos
    {
        public enum EnumTipoVencimento
        {
            tvNormal = 0
        }

        public enum PreencheDadosProcessamento
        {
            PPDRem = 1
        }
    }

    public class RhpBEParametros
    {
        public string CodAbonoFamilia { get; set; }

        public string CodMajNFilhos { get; set; }

        public string CodBonifDef { get; set; }

        public string CodSubVitalicio { get; set; }

        public string CodTerceiraPessoa { get; set; }

        public string CodMonoParental { get; set; }
    }

    public class RhpBEProcessamento
    {
        public int NumProc { get; set; }

        public List<RhpBERemuneracaoProc> Remuneracoes { get; } = new List<RhpBERemuneracaoProc>();
    }

    public class RhpBERemuneracaoProc
    {
        public string Codigo { get; set; }

        public double Valor { get; set; }
    }

    public class RhpBEAltMensaisRemuneracao
    {
        public short Ano { get; set; }

        public bool EmModoEdicao { get; set; }

        public string Funcionario { get; set; }

        public byte Mes { get; set; }

        public string Moeda { get; set; }

        public string Observacoes { get; set; }

        public double Quantidade { get; set; }

        public double ValorUnitario { get; set; }

        public double Valor { get; set; }

        public string Remuneracao { get; set; }

        public byte TipoVencimento { get; set; }

        public string Periodo { get; set; }
    }
}
