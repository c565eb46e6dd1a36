// Stand-in for the SQL Server Compact 3.5 ADO.NET provider (System.Data.SqlServerCe): the data reader that
// its commands return, handed on to SQLite. LINQ to SQL looks this type up by name in the provider's module.
namespace System.Data.SqlServerCe
{
    using System.Collections;
    using System.Data.Common;
    using Mono.Data.Sqlite;

    /// <summary>
    /// A data reader that hands its work on to a SQLite data reader.
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public override int Depth
        {
            get { return this.reader.Depth; }
        }

        public override int FieldCount
        {
            get { return this.reader.FieldCount; }
        }

        public override bool HasRows
        {
            get { return this.reader.HasRows; }
        }

        public override bool IsClosed
        {
            get { return this.reader.IsClosed; }
        }

        public override int RecordsAffected
        {
            get { return this.reader.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return this.reader[ordinal]; }
        }

        public override object this[string name]
        {
            get { return this.reader[name]; }
        }

        public override bool GetBoolean(int ordinal)
        {
            return this.reader.GetBoolean(ordinal);
        }

        public override byte GetByte(int ordinal)
        {
            return this.reader.GetByte(ordinal);
        }

        public override char GetChar(int ordinal)
        {
            return this.reader.GetChar(ordinal);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return this.reader.GetDataTypeName(ordinal);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return this.reader.GetDateTime(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return this.reader.GetDecimal(ordinal);
        }

        public override double GetDouble(int ordinal)
        {
            return this.reader.GetDouble(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            return this.reader.GetFieldType(ordinal);
        }

        public override float GetFloat(int ordinal)
        {
            return this.reader.GetFloat(ordinal);
        }

        public override Guid GetGuid(int ordinal)
        {
            return this.reader.GetGuid(ordinal);
        }

        public override short GetInt16(int ordinal)
        {
            return this.reader.GetInt16(ordinal);
        }

        public override int GetInt32(int ordinal)
        {
            return this.reader.GetInt32(ordinal);
        }

        public override long GetInt64(int ordinal)
        {
            return this.reader.GetInt64(ordinal);
        }

        public override string GetName(int ordinal)
        {
            return this.reader.GetName(ordinal);
        }

        public override string GetString(int ordinal)
        {
            return this.reader.GetString(ordinal);
        }

        public override object GetValue(int ordinal)
        {
            return this.reader.GetValue(ordinal);
        }

        public override bool IsDBNull(int ordinal)
        {
            return this.reader.IsDBNull(ordinal);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return this.reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return this.reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override IEnumerator GetEnumerator()
        {
            return this.reader.GetEnumerator();
        }

        /// <summary>
        /// Gets the columns' schema, which LINQ to SQL reads to buffer the rows. The INTEGER key columns are the
        /// Int IDENTITY columns that SqlCeCommand rewrote, so they are given as Int32 again.
        /// </summary>
        /// <returns>The schema table.</returns>
        public override DataTable GetSchemaTable()
        {
            DataTable schema = this.reader.GetSchemaTable();
            foreach (DataRow column in schema.Rows)
            {
                // Every column declared INTEGER is given as Int32 here, key or not, where
                // Mono.Data.Sqlite would report Int64; the real provider reports each column's own
                // type, so a bigint column stays Int64 there.
                if (string.Equals((string)column["DataTypeName"], "INTEGER", StringComparison.OrdinalIgnoreCase))
                {
                    column["DataType"] = typeof(int);
                }
            }

            return schema;
        }

        public override int GetOrdinal(string name)
        {
            return this.reader.GetOrdinal(name);
        }

        public override int GetValues(object[] values)
        {
            return this.reader.GetValues(values);
        }

        public override bool NextResult()
        {
            return this.reader.NextResult();
        }

        public override bool Read()
        {
            return this.reader.Read();
        }

        public override void Close()
        {
            this.reader.Close();
        }
    }
}
