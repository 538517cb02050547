/*
 * Defines the base for engines that reach the ERP database. Subclasses supply login, company
 * listing, raw queries, updates and transactions. The base turns query results into typed entities
 * and writes the AbonoFamilia rate tables. Initialize stores the product line, instance and
 * version for later calls. GetData<T> runs the subclass's DataTable query and maps each row onto a
 * new T by matching column names to property names. UpdateMontantesApoioFamilia sends one SQL
 * batch through UpdateDataEx and reports success from the count it returns.
 */
using Drarotro.Entities;
using Drarotro.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using UpgradeHelpers.DB;

namespace Drarotro.Engines
{
    public abstract class EngineBase
    {
        public int ErpVersion { get; private set; }

        public Enums.LinhaProdutos Line { get; private set; }

        public string Instance { get; private set; }

        public string ErpInstallPath { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The base version only records the three values and always returns true; an override can
        /// add its own setup and report failure.
        /// </summary>
        public virtual bool Initialize(Enums.LinhaProdutos line, string instance, int version)
        {
            Line = line;
            Instance = instance;
            ErpVersion = version;

            return true;
        }

        public abstract ErpUser ValidateLogin(string user, string pwd, bool WinAuth);
        public abstract IEnumerable<Company> GetCompanies();
        public abstract DataTable GetData(Company company, string query);

        /// <summary>
        /// Executa uma query em uma entidade
        /// </summary>
        /// <typeparam name="T">Entidade</typeparam>
        /// <param name="company">Empresa</param>
        /// <param name="query">Query</param>
        /// <returns></returns>
        public IEnumerable<T> GetData<T>(Company company, string query)
            where T : new()
        {
            // Rows are copied eagerly into a list, so the returned sequence is complete when the
            // method returns; a table with no rows gives an empty list.
            DataTable table = GetData(company, query);

            //Create a list to hold the entity list.
            List<T> entities = new List<T>();

            foreach (var item in table.Rows)
            {
                T newitem = ConvertToEntity<T>(item as DataRow);
                entities.Add(newitem);
            }

            return entities;
        }

        public abstract string GetCodigoAbonoFamilia(Company company);

        public abstract void UpdateData(Company company, string query);

        public abstract int UpdateDataEx(Company company, string query);

        /// <summary>
        /// Maps one row by name. Each column whose name matches a public instance property,
        /// ignoring case, is converted to that property's type and assigned. Columns without a
        /// matching property are skipped, and properties without a column keep their defaults.
        /// </summary>
        public static T ConvertToEntity<T>(DataRow tableRow)
            where T : new()
        {
            //Create a new type of the entity I want
            Type t = typeof(T);
            T returnObject = new T();
            foreach (var item in tableRow.Table.Columns)
            {
                string columnName = ((System.Data.DataColumn)item).ColumnName;

                //Get the property information based on the type
                PropertyInfo propertyInfo = t.GetProperty(columnName.ToLower(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (propertyInfo != null)
                {
                    object value = tableRow[columnName];

                    // A nullable property turns DBNull into null and converts anything else to the
                    // underlying type, e.g. a decimal 5 into an int? property becomes 5.
                    if (Nullable.GetUnderlyingType(propertyInfo.PropertyType) != null)
                    {
                        if (value is DBNull)
                            value = null;
                        else
                            value = Convert.ChangeType(value, Nullable.GetUnderlyingType(propertyInfo.PropertyType));
                    }
                    else
                    {
                        // A non-nullable target is converted directly, and Convert.ChangeType
                        // throws InvalidCastException for DBNull, so a column that can be null
                        // needs a nullable property.
                        value = Convert.ChangeType(value, propertyInfo.PropertyType);
                    }

                    propertyInfo.SetValue(returnObject, value, null);
                }
            }
            return returnObject;
        }

        public abstract void BeginTransaction(Company company);

        public abstract void RollBackTransaction(Company company);

        public abstract void CommitTransaction(Company company);

        /// <summary>
        /// Deletes and reinserts one year's rows in the three AbonoFamilia tables, then updates
        /// ParametrosRHP, all in a single batch. It returns true only when UpdateDataEx reports a
        /// count above zero. The base opens no transaction itself.
        /// </summary>
        public bool UpdateMontantesApoioFamilia(Company company)
        {
            // Each DELETE before its INSERT lets the batch be rerun without doubling rows; UNION
            // drops duplicate rows, so each SELECT line must stay distinct.
            var sql = @"
-- Portaria n.º 112/2025/1, de 14 de março
DELETE FROM AbonoFamiliaEscaloes WHERE Ano = 2025;

INSERT INTO AbonoFamiliaEscaloes (Ano, Escalao, LimiteRendimentos, AbonoAte12Meses, AbonoAte36Meses, AbonoAte72Meses, AbonoMais72Meses,PreNatal, BolsaEstudo, MajoracaoMonoparental )
SELECT 2025, 1, 0.5, 186.87, 186.87, 73.51, 73.51, 186.87, 72, 50
UNION 
SELECT 2025, 2, 1, 158.17, 158.17, 73.51, 73.51, 158.17, 72, 50
UNION 
SELECT 2025, 3, 1.7, 129.23, 129.23, 58.05, 53.18, 129.23, 0, 50
UNION 
SELECT 2025, 4, 2.5, 86.53, 86.53, 43.81, 0, 86.53, 0, 50;

DELETE FROM AbonoFamiliaMajoracao WHERE Ano = 2025;

INSERT INTO AbonoFamiliaMajoracao (Ano, Escalao, NumFilhos, TipoMajoracao, FactorMajorante, IdadeMin, IdadeMax )
SELECT 2025, 1, 2, 1, 63.56, 0, 3
UNION
SELECT 2025, 1, 3, 1, 104.66, 0, 3
UNION
SELECT 2025, 2, 2, 1, 56.40, 0, 3
UNION
SELECT 2025, 2, 3, 1, 90.33, 0, 3
UNION
SELECT 2025, 3, 2, 1, 53.18, 0, 3
UNION
SELECT 2025, 3, 3, 1, 83.91, 0, 3
UNION
SELECT 2025, 4, 2, 1, 38.43, 0, 3
UNION
SELECT 2025, 4, 3, 1, 54.5, 0, 3;

DELETE FROM AbonoFamiliaEscaloesDeficiencia WHERE Ano = 2025;

INSERT AbonoFamiliaEscaloesDeficiencia (Ano, Idade, ValorSubsidio) VALUES (2025, 14, 72.59);
INSERT AbonoFamiliaEscaloesDeficiencia (Ano, Idade, ValorSubsidio) VALUES (2025, 18, 105.73);
INSERT AbonoFamiliaEscaloesDeficiencia (Ano, Idade, ValorSubsidio) VALUES (2025, 24, 141.52);

UPDATE ParametrosRHP SET MajMonoParPreNat = 35, ValorAssistenciaPessoa = 125.48;

";
            return (UpdateDataEx(company, sql) > 0);
        }

        public abstract IEnumerable<Employee> GetEmployees(Company company, DateTime periodoInicial, DateTime periodoFinal, ProgressChangedEventHandler progressHandler, CancelEventArgs cancelArgs);

        public abstract void InsertEarning(Company company, string funcionario, string periodo, string codMod, double valor, int mes, string observacoes);
    }
}
