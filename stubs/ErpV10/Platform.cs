// Stand-in for the ERP V10 platform SDK (StdPlatBS100, StdBE100, AdmEngine100, AdmBE100): it opens
// an instance's platform data (Plataforma.xml: users, companies, categories, environment type) and
// answers the logins, company lists and categories asked of it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ErpV10StandIn;
using StdBE100;

namespace StdBE100
{
    public static class StdBETipos
    {
        public enum EnumTipoPlataforma
        {
            tpEmpresarial = 0,
            tpProfissional = 1,
            tpStarter = 2,
            tpEasy = 3,
            tpExpress = 4
        }

        public enum EnumTipoAmbiente
        {
            AmbientePrivadoStandard = 0,
            AmbientePSSregEmpresaHibrido = 1,
            AmbientePublicoStandard = 2
        }
    }

    public class StdBETransaccao
    {
    }
}

namespace AdmEngine100
{
    public class clsUtilizadores
    {
        public enum EnumLogin
        {
            OK = 0,
            UTILIZADOR_INEXISTENTE = 1,
            PASSWORD_INVALIDA = 2,
            UTILIZADOR_DESATIVADO = 3,
            ELogin_OK = OK,
            ELogin_PwdErrada = PASSWORD_INVALIDA,
            ELogin_Desativado = UTILIZADOR_DESATIVADO
        }

        private readonly DataSet platform;

        internal clsUtilizadores(DataSet platform)
        {
            this.platform = platform;
        }

        public EnumLogin Login(string user, string pwd, bool auditar)
        {
            var row = PlatformData.User(platform, user);
            if (row == null)
            {
                return EnumLogin.UTILIZADOR_INEXISTENTE;
            }
            if (!DataStore.Flag(row, "Activo"))
            {
                return EnumLogin.UTILIZADOR_DESATIVADO;
            }
            return PlatformData.Decode(DataStore.Text(row, "Password")) == (pwd ?? string.Empty) ? EnumLogin.OK : EnumLogin.PASSWORD_INVALIDA;
        }
    }
}

namespace AdmBE100
{
    public static class AdmBETipos
    {
        public enum EnumIFLocalizacaoSede
        {
            SedeNacional = 0,
            SedeCE = 1,
            SedeForaCE = 2
        }
    }

    public class AdmBEEmpresa
    {
        public string Identificador { get; set; }

        public string IDNome { get; set; }

        public string Categoria { get; set; }

        public AdmBETipos.EnumIFLocalizacaoSede IFLocalizacaoSede { get; set; }
    }

    public class AdmBECategoriaEmpresa
    {
        public string Categoria { get; set; }

        public string Descricao { get; set; }
    }
}

namespace StdPlatBS100
{
    public class StdBELoginDrarotro
    {
        public string Utilizador { get; set; }

        public string Password { get; set; }
    }
    public class StdBSConfApl
    {
        public string AbvtApl { get; set; }

        public string NomeAplicacao { get; set; }

        public string Utilizador { get; set; }

        public string PwdUtilizador { get; set; }

        public string Instancia { get; set; }

        public bool AutenticacaoWindows { get; set; }
    }

    public class StdPlatBS
    {
        public bool Inicializada { get; private set; }

        public StdBSContexto Contexto { get; private set; }

        public StdBSCriptografia Criptografia { get; } = new StdBSCriptografia();

        public StdBSAdministrador Administrador { get; private set; }

        public StdBSFuncoesGlobais FuncoesGlobais { get; } = new StdBSFuncoesGlobais();

        /// <summary>
        /// Opens the instance's platform data; the platform stays uninitialized when the instance
        /// has none.
        /// </summary>
        public void AbrePlataforma(StdBETipos.EnumTipoPlataforma tipoPlataforma, StdBSConfApl confApl)
        {
            var file = Path.Combine(DataStore.InstanceFolder((int)tipoPlataforma, confApl.Instancia), PlatformData.FileName);
            if (!File.Exists(file))
            {
                return;
            }
            var platform = DataStore.Load(file);
            var ambiente = DataStore.Rows(platform, "Ambiente").FirstOrDefault();
            Contexto = new StdBSContexto { TipoAmbiente = (StdBETipos.EnumTipoAmbiente)(int)(ambiente == null ? 0 : DataStore.Number(ambiente, "TipoAmbiente")) };
            Administrador = new StdBSAdministrador(platform);
            Inicializada = true;
        }
    }

    public class StdBSFuncoesGlobais
    {
        /// <summary>
        /// The stand-in's companies keep the calendar year as their accounting year.
        /// </summary>
        public int DaAnoContabilistico(string empresa, int mes, int ano)
        {
            return ano;
        }

        public string CriaGuid(bool comChavetas)
        {
            return comChavetas ? Guid.NewGuid().ToString("B").ToUpperInvariant() : Guid.NewGuid().ToString().ToUpperInvariant();
        }
    }

    public class StdBSContexto
    {
        public StdBETipos.EnumTipoAmbiente TipoAmbiente { get; set; }
    }

    /// <summary>
    /// The stand-in keeps passwords Base64-encoded; Descripta decodes them.
    /// </summary>
    public class StdBSCriptografia
    {
        public string Descripta(string texto, int tamanho)
        {
            return PlatformData.Decode(texto);
        }
    }

    public class StdBSAdministrador
    {
        private readonly DataSet platform;

        internal StdBSAdministrador(DataSet platform)
        {
            this.platform = platform;
            MotorAdm = new MotorAdm(platform);
            NovoMotorAdm = new NovoMotorAdm(platform);
        }

        public MotorAdm MotorAdm { get; }

        public NovoMotorAdm NovoMotorAdm { get; }

        public bool UtilizadorAcedeAplicacao(string user, string aplicacao)
        {
            var row = PlatformData.User(platform, user);
            return row != null && DataStore.InList(row, "Aplicacoes", aplicacao);
        }
    }

    public class MotorAdm
    {
        internal MotorAdm(DataSet platform)
        {
            Utilizadores = new AdmEngine100.clsUtilizadores(platform);
        }

        public AdmEngine100.clsUtilizadores Utilizadores { get; }
    }

    public class NovoMotorAdm
    {
        internal NovoMotorAdm(DataSet platform)
        {
            Utilizadores = new AdmUtilizadores(platform);
            Empresas = new AdmEmpresas(platform);
            CategoriasEmpresas = new AdmCategoriasEmpresas(platform);
        }

        public AdmUtilizadores Utilizadores { get; }

        public AdmEmpresas Empresas { get; }

        public AdmCategoriasEmpresas CategoriasEmpresas { get; }
    }

    public class AdmUtilizadores
    {
        private readonly DataSet platform;

        internal AdmUtilizadores(DataSet platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// The ERP login mapped to a Windows user, with its password as stored; null when none is.
        /// </summary>
        public StdBELoginDrarotro DaLoginDrarotro(string windowsUser)
        {
            var row = DataStore.Rows(platform, "Utilizadores").FirstOrDefault(r => string.Equals(DataStore.Text(r, "LoginWindows"), windowsUser, StringComparison.OrdinalIgnoreCase));
            return row == null ? null : new StdBELoginDrarotro { Utilizador = DataStore.Text(row, "Utilizador"), Password = DataStore.Text(row, "Password") };
        }

        /// <summary>
        /// The user's Operacoes list holds the operations as "COMPANY:APP:OPERATION".
        /// </summary>
        public bool AcedeOperacao(string user, string empresa, string aplicacao, string operacao)
        {
            var row = PlatformData.User(platform, user);
            return row != null && DataStore.InList(row, "Operacoes", $"{empresa}:{aplicacao}:{operacao}");
        }
    }

    public class AdmEmpresas
    {
        private readonly DataSet platform;

        internal AdmEmpresas(DataSet platform)
        {
            this.platform = platform;
        }

        public List<AdmBE100.AdmBEEmpresa> ListaEmpresasUtilizador(string user, bool apenasActivas)
        {
            var row = PlatformData.User(platform, user);
            return Companies(r => row != null && DataStore.InList(row, "Empresas", DataStore.Text(r, "Codigo")));
        }

        public List<AdmBE100.AdmBEEmpresa> ListaEmpresasAplicacao(string aplicacao, bool apenasActivas)
        {
            return Companies(r => DataStore.InList(r, "Aplicacoes", aplicacao));
        }

        private List<AdmBE100.AdmBEEmpresa> Companies(Func<DataRow, bool> filter)
        {
            return DataStore.Rows(platform, "Empresas").Where(filter).Select(r => new AdmBE100.AdmBEEmpresa
            {
                Identificador = DataStore.Text(r, "Codigo"),
                IDNome = DataStore.Text(r, "Nome"),
                Categoria = DataStore.Text(r, "Categoria"),
                IFLocalizacaoSede = (AdmBE100.AdmBETipos.EnumIFLocalizacaoSede)(int)DataStore.Number(r, "LocalizacaoSede")
            }).ToList();
        }
    }

    public class AdmCategoriasEmpresas
    {
        private readonly DataSet platform;

        internal AdmCategoriasEmpresas(DataSet platform)
        {
            this.platform = platform;
        }

        public AdmBE100.AdmBECategoriaEmpresa Edita(string categoria)
        {
            var row = DataStore.Rows(platform, "Categorias").FirstOrDefault(r => DataStore.Text(r, "Categoria") == categoria);
            return row == null ? null : new AdmBE100.AdmBECategoriaEmpresa { Categoria = categoria, Descricao = DataStore.Text(row, "Descricao") };
        }
    }
}

namespace ErpV10StandIn
{
    internal static class PlatformData
    {
        public const string FileName = "Plataforma.xml";

        public static DataRow User(DataSet platform, string user)
        {
            return DataStore.Rows(platform, "Utilizadores").FirstOrDefault(r => string.Equals(DataStore.Text(r, "Utilizador"), user, StringComparison.OrdinalIgnoreCase));
        }

        public static string Decode(string stored)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(stored ?? string.Empty));
        }
    }
}
