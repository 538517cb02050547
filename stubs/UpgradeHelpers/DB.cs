// Replacement for UpgradeHelpers.DB (a code-migration helper library that no registry serves):
// command time-outs and the transaction open on a connection.
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace UpgradeHelpers.DB
{
    public static class DbConnectionHelper
    {
        private const int DefaultCommandTimeOut = 30;

        public static void ResetCommandTimeOut(DbCommand command)
        {
            command.CommandTimeout = DefaultCommandTimeOut;
        }
    }

    public static class TransactionManager
    {
        private static readonly ConditionalWeakTable<DbConnection, DbTransaction> transactions = new ConditionalWeakTable<DbConnection, DbTransaction>();

        /// <summary>
        /// Begins a transaction on the connection and keeps it as the one open there.
        /// </summary>
        public static DbTransaction BeginTransaction(DbConnection connection)
        {
            var transaction = connection.BeginTransaction();
            transactions.Remove(connection);
            transactions.Add(connection, transaction);
            return transaction;
        }

        /// <summary>
        /// Hands the command the transaction still open on its connection, if there is one.
        /// </summary>
        public static void SetCommandTransaction(DbCommand command)
        {
            if (command.Connection != null && transactions.TryGetValue(command.Connection, out var transaction) && transaction.Connection != null)
            {
                command.Transaction = transaction;
            }
        }
    }
}
