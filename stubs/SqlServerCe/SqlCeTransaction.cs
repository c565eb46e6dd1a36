// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe): a transaction on a
// SqlCeConnection, handed on to SQLite. LINQ to SQL needs Connection to be the provider's own connection.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using Mono.Data.Sqlite;

    /// <summary>
    /// A transaction that hands its work on to a SQLite transaction.
    /// </summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction transaction)
        {
            this.connection = connection;
            this.Transaction = transaction;
        }

        public override IsolationLevel IsolationLevel
        {
            get { return this.Transaction.IsolationLevel; }
        }

        internal SqliteTransaction Transaction { get; private set; }

        protected override DbConnection DbConnection
        {
            get { return this.connection; }
        }

        public override void Commit()
        {
            this.Transaction.Commit();
        }

        public override void Rollback()
        {
            this.Transaction.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Transaction.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
