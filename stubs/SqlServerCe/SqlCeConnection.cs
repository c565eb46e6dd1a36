// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe): a connection to the
// ".sdf" database, which is a SQLite file opened through Mono.Data.Sqlite.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using Mono.Data.Sqlite;

    /// <summary>
    /// A connection that hands its work on to a SQLite connection.
    /// </summary>
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection connection = new SqliteConnection();

        public override string ConnectionString
        {
            get { return this.connection.ConnectionString; }
            set { this.connection.ConnectionString = value; }
        }

        public override string Database
        {
            get { return this.connection.Database; }
        }

        public override string DataSource
        {
            get { return this.connection.DataSource; }
        }

        public override string ServerVersion
        {
            // Gives SQLite's version string, not the SQL Server Compact version the real provider
            // reports.
            get { return this.connection.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return this.connection.State; }
        }

        internal SqliteConnection Connection
        {
            get { return this.connection; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            this.connection.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            this.connection.Open();
            this.OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            ConnectionState state = this.connection.State;
            this.connection.Close();
            this.OnStateChange(new StateChangeEventArgs(state, ConnectionState.Closed));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level is ignored and SQLite's default transaction is begun, whereas
            // SQL Server Compact applies the level asked for.
            return new SqlCeTransaction(this, this.connection.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.connection.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
