using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using CblBE100;
using ErpBS100;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Helpers;
using StdPlatBS100;

namespace DRAROTRO.PelteTix.AccountIntegrator.Engines
{
    /// <summary>
    /// Common contract for the ERP engines; subclasses supply product discovery, login, lookups and
    /// document validation and saving.
    /// </summary>
    internal abstract class EngineBase
    {
        /// <summary>
        /// Nome de utilizador do ERP
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Palavra-passe de Utilizador do Erp
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Instancia do StdPlatBS100
        /// </summary>
        public StdPlatBS Plataforma { get; internal set; }

        /// <summary>
        /// Instancia do ErpBS100
        /// </summary>
        public ErpBS Motor { get; internal set; }

        /// <summary>
        /// Produto a ser utilizado com este engine
        /// </summary>
        public DtoProduct Product { get; private set; }

        /// <summary>
        /// Instância do produto a ser utilizada
        /// </summary>
        public string Instance { get; private set; }

        /// <summary>
        /// Efetua o inicializacao do engine
        /// </summary>
        /// <param name="product">Propriedades do produto a ser utilizado com este engine</param>
        /// <param name="instance">Instancia do produto a ser utilizada</param>
        public virtual bool Initialize(DtoProduct product, string instance)
        {
            // Callers read Product and Instance afterwards, so Initialize must run before any
            // other member that relies on them; the base version always returns true.
            Product = product;
            Instance = instance;
            return true;
        }

        /// <summary>
        /// Instancia do engine suporta a manipulacao de entidades para administracoes publicas
        /// </summary>
        public virtual bool IsPublicSector()
        {
            // Defaults to false; only engines that handle public-sector entities override it.
            return false;
        }

        /// <summary>
        /// Verifica se o motor em questao consegue comunicar com um banco de dados definido para uma versao especifica
        /// </summary>
        /// <param name="company">Nome da empresa</param>
        /// <returns></returns>
        public virtual bool IsVersionValid(string company)
        {
            // Defaults to accepting any company database; engines tied to a specific version
            // override it.
            return true;
        }

        /// <summary>
        /// Devolve informações do motor sobre os produtos suportados por este
        /// </summary>
        /// <returns></returns>
        public abstract List<DtoProduct> GetSupportedProducts();

        /// <summary>
        /// Devolve as instâncias do produto indicado
        /// </summary>
        /// <param name="product">Dados do produto em questão</param>
        /// <returns></returns>
        public abstract string[] GetInstances(DtoProduct product);

        /// <summary>
        /// Verifica se o Utilizador é válido
        /// </summary>
        /// <param name="user">Username</param>
        /// <param name="pwd">Password</param>
        /// <param name="WinAuth">autenticação integrada</param>
        /// <returns></returns>
        public abstract ErpUser ValidateLogin(string user, string pwd, bool WinAuth);

        /// <summary>
        /// Verifica se o utilizador tem os privilégios necessários
        /// </summary>
        /// <param name="user">Username</param>
        /// <param name="empresa">Nome da empresa</param>
        /// <returns></returns>
        public abstract bool UserHasRequiredPermissions(string user, string empresa);

        /// <summary>
        /// Devolve as empresas
        /// </summary>
        /// <param name="progress">Feedback do processo</param>
        /// <param name="cancelArgs">Pedido de cancelamento</param>
        /// <returns>Listagem de empresas</returns>
        public abstract IEnumerable<Company> GetCompanies(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs);

        /// <summary>
        /// Devolve os diários
        /// </summary>
        /// <param name="progress">Feedback do processo</param>
        /// <param name="cancelArgs">Pedido de cancelamento</param>
        /// <returns>Cursor com os diários</returns>
        public abstract IEnumerable<ParCodigoDescricao> GetJournals(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs);

        /// <summary>
        /// Devolve os documentos
        /// </summary>
        /// <param name="progress">Feedback do processo</param>
        /// <param name="cancelArgs">Pedido de cancelamento</param>
        /// <returns>Cursor com os Documentos</returns>
        public abstract IEnumerable<ParCodigoDescricao> GetDocuments(ProgressChangedEventHandler progress, CancelEventArgs cancelArgs);

        /// <summary>
        /// Devolve a chave do país onde a empresa está sediada (por exemplo PT, BR,  etc)
        /// </summary>
        /// <returns></returns>
        public abstract string GetCountryKey();

        /// <summary>
        /// Faz validações ao documento que está a ser importado
        /// </summary>
        /// <param name="parameters">Ficheiro de configurações</param>
        /// <param name="documento">Documento a ser importado para o ERP</param>
        /// <param name="docCbl">Documento de liquidação. Preenchido quando existem</param>
        /// <param name="strErros">Lista de erros encontrado</param>
        /// <returns></returns>
        public abstract bool ValidaDocumento(Parameters parameters, AccountDocument documento, out CblBEDocumento docCbl,
            out string strErros);

        /// <summary>
        /// Faz a gravação do documento no ERP
        /// </summary>
        /// <param name="parameters">Ficheiro de configurações</param>
        /// <param name="documento">Informação do documento de acordo com o standard</param>
        /// <param name="asDraft">Indica se o documento tem de ser gravado como draft</param>
        /// <param name="numDiario">Número de diário em que foi gravado o documento</param>
        /// <param name="strAvisos">Resultado de avisos/problemas de momento da foi gravado o documento</param>
        /// <returns></returns>
        public abstract bool GravaDocumento(Parameters parameters, AccountDocument documento, bool asDraft, out int numDiario,
            out string strAvisos);

        /// <summary>
        /// Método auxiliar que converte os tipos nativos da base de dados em tipos reconhecidos pelo C#
        /// </summary>
        /// <param name="value">Valor do SQL para conversão</param>
        /// <typeparam name="T">Tipo de retorno</typeparam>
        /// <returns>Valor C# compativel</returns>
        internal static T SafeType<T>(object value)
        {
            // Null, DBNull and empty or whitespace-only strings all become default(T), so a blank
            // column gives 0, false, null or DateTime.MinValue rather than a conversion error.
            if (DBNull.Value.Equals(value) || value == null || (value as string) != null && string.IsNullOrWhiteSpace(value as string))
            {
                return default(T);
            }

            var type = typeof(T);
            // Unwraps Nullable<T> so that int? is converted like int; the final cast then boxes it
            // back correctly.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(short))
            {
                value = Convert.ToInt16(value);
            }
            else if (type == typeof(int))
            {
                value = Convert.ToInt32(value);
            }
            else if (type == typeof(float))
            {
                value = Convert.ToSingle(value);
            }
            else if (type == typeof(double))
            {
                value = Convert.ToDouble(value);
            }
            else if (type == typeof(DateTime))
            {
                // Strings are parsed with the current culture, so a text date can read differently
                // on machines with different regional settings.
                value = Convert.ToDateTime(value);
            }
            else if (type == typeof(string))
            {
                value = Convert.ToString(value);
            }
            else if (type == typeof(decimal))
            {
                value = Convert.ToDecimal(value);
            }
            else if (type == typeof(byte))
            {
                value = Convert.ToByte(value);
            }
            else if (type == typeof(bool))
            {
                // A string must read "True" or "False"; numeric values convert as nonzero is true.
                value = Convert.ToBoolean(value);
            }
            else if (type.IsEnum)
            {
                // Enums are converted through int, so the value reaching the final cast is a boxed
                // int; for enums whose underlying type is not int that cast throws.
                value = SafeType<int>(value);
            }

            // Types not listed above are passed through unchanged and throw InvalidCastException
            // if the stored value is of another type.
            return (T)value;
        }

        /// <summary>
        /// Construtor do engine
        /// </summary>
        protected EngineBase()
        {
        }

        /// <summary>
        /// Runs the query on Motor, so Motor must be set beforehand; each row becomes one item
        /// through mapper.
        /// </summary>
        public virtual BindingList<T> GetEntityData<T>(Func<DataRow, T> mapper, string query,
            ProgressChangedEventHandler progressDispatcher, CancelEventArgs cancelEventArgs)
        {
            var ret = new BindingList<T>();
            var data = Motor.ConsultaDataTable(query);
            var total = data.Rows.Count;
            var count = 0;

            // An empty result returns an empty list and never reports progress.
            if (total > 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    ret.Add(mapper(row));
                    count++;
                    // Percentage after each row, rounded: with 3 rows the reports are 33, 67 and
                    // 100.
                    progressDispatcher?.Invoke(this, new ProgressChangedEventArgs(Convert.ToInt32((100d / total) * count), string.Empty));
                    // Cancellation is checked only after a row has been added and reported, so at
                    // least one row is processed; the rows already read are discarded when the
                    // exception is thrown.
                    if (cancelEventArgs != null && cancelEventArgs.Cancel)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }

            return ret;
        }
    }
}
