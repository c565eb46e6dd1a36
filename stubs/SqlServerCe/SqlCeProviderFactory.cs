// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe), which LINQ to SQL uses
// for a ".sdf" database: the provider factory registered under the invariant name System.Data.SqlServerCe.3.5.
// The work is handed on to SQLite through Mono.Data.Sqlite.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;

    /// <summary>
    /// Creates the provider's connections.
    /// </summary>
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        /// <summary>
        /// The instance that DbProviderFactories hands out.
        /// </summary>
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlCeConnection();
        }
    }
}
