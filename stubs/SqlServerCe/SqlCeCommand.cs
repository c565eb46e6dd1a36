// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe): a command, handed on to
// SQLite. It rewrites only what SQLite rejects in the commands that LINQ to SQL sends in SQL Server Compact mode.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Text.RegularExpressions;
    using Mono.Data.Sqlite;

    /// <summary>
    /// A command that hands its work on to a SQLite command.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex top = new Regex(@"\bTOP \(([^()]+)\)\s*");
        private static readonly Regex primaryKey = new Regex(@",\s*CONSTRAINT \[[^\]]*\] PRIMARY KEY \([^)]*\)");

        private readonly SqliteCommand command = new SqliteCommand();
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return this.command.CommandTimeout; }
            set { this.command.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return this.command.CommandType; }
            set { this.command.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return this.command.UpdatedRowSource; }
            set { this.command.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return this.connection;
            }

            set
            {
                this.connection = (SqlCeConnection)value;
                this.command.Connection = this.connection == null ? null : this.connection.Connection;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return this.command.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get
            {
                return this.transaction;
            }

            set
            {
                this.transaction = (SqlCeTransaction)value;
                this.command.Transaction = this.transaction == null ? null : this.transaction.Transaction;
            }
        }

        public override void Cancel()
        {
            this.command.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            this.command.CommandText = Rewrite(this.CommandText);
            return this.command.CommandText.Length == 0 ? 0 : this.command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            this.command.CommandText = Rewrite(this.CommandText);
            return this.command.ExecuteScalar();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return this.command.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            this.command.CommandText = Rewrite(this.CommandText);
            return new SqlCeDataReader(this.command.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.command.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rewrites the SQL Server Compact syntax that SQLite rejects: the dbo schema, @@IDENTITY, TOP,
        /// IDENTITY columns with their separate primary key, and foreign keys added afterwards, which SQLite
        /// can't add and are left out.
        /// </summary>
        /// <param name="text">The command text that LINQ to SQL sent.</param>
        /// <returns>The command text for SQLite; empty when there is nothing to run.</returns>
        private static string Rewrite(string text)
        {
            if (text.StartsWith("ALTER TABLE", StringComparison.Ordinal) && text.Contains("FOREIGN KEY"))
            {
                return string.Empty;
            }

            text = text.Replace("[dbo].", string.Empty).Replace("CONVERT(Int,@@IDENTITY)", "last_insert_rowid()");
            if (text.StartsWith("CREATE TABLE", StringComparison.Ordinal))
            {
                text = primaryKey.Replace(text.Replace("Int NOT NULL IDENTITY", "INTEGER PRIMARY KEY AUTOINCREMENT"), string.Empty);
            }

            for (Match match = top.Match(text); match.Success; match = top.Match(text))
            {
                // The SELECT ends where its enclosing parenthesis closes, or with the text.
                int end = match.Index;
                for (int depth = 0; end < text.Length && (text[end] != ')' || depth > 0); end++)
                {
                    depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
                }

                text = text.Substring(0, end) + " LIMIT " + match.Groups[1].Value + text.Substring(end);
                text = text.Remove(match.Index, match.Length);
            }

            return text;
        }
    }
}
