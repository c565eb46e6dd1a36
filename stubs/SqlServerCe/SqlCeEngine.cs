// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe): the engine that
// LINQ to SQL's DataContext.CreateDatabase calls to create the database file, here an empty SQLite file.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using Mono.Data.Sqlite;

    /// <summary>
    /// Creates database files.
    /// </summary>
    public sealed class SqlCeEngine
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Creates the empty database file named by the connection string's Data Source.
        /// </summary>
        public void CreateDatabase()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = this.connectionString };
            SqliteConnection.CreateFile((string)builder["Data Source"]);
        }
    }
}
