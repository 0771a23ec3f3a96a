/*
 * Opens a MySQL connection and runs queries on it, filling in @name placeholders as literal text
 * before the command is created. Select builds a FenvitoDataTable from the reader: first the
 * columns, from the field names and types, then one row per record. Bind matches parameters
 * without regard to case, and Literal chooses each value's SQL form by its type. Derived classes
 * supply Escape, CreateCommand, State and Close.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using DatabaseLibrary.MySQL;

namespace DatabaseLibrary
{
    /// <summary>
    /// A database connection. Connect opens one on the MySQL C API; Select runs a query with Parameter values
    /// into a FenvitoDataTable.
    /// </summary>
    public abstract class DB_Connection
    {
        public abstract ConnectionState State { get; }

        public abstract void Close();

        /// <summary>
        /// The text escaped for a quoted SQL literal.
        /// </summary>
        internal abstract string Escape(string text);

        internal abstract IDbCommand CreateCommand(string Sql);

        public static DB_Connection Connect(string Server, uint Port, string Database, string User, string Password)
        {
            MySQL_Connection connection = new MySQL_Connection(Server, Port, Database, User, Password);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a query; every @name in Sql whose name a parameter has is replaced by that value as a literal.
        /// </summary>
        public FenvitoDataTable Select(string Sql, params Parameter[] Parms)
        {
            FenvitoDataTable table = new FenvitoDataTable();
            using (IDbCommand cmd = CreateCommand(Bind(Sql, Parms)))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                // One buffer serves every record, and each GetValues overwrites it.
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        internal string Bind(string Sql, Parameter[] Parms)
        {
            return Regex.Replace(Sql, @"@(\w+)", m =>
            {
                foreach (Parameter p in Parms)
                {
                    // A leading @ on the parameter name is ignored, and case does not matter, so a
                    // parameter named "@id" fills "@ID". The first matching parameter wins.
                    if (p != null && string.Compare(p.Name.TrimStart('@'), m.Groups[1].Value, true) == 0)
                    {
                        return Literal(p.Value);
                    }
                }
                // A placeholder that no parameter names stays in the SQL as written.
                return m.Value;
            });
        }

        private string Literal(object Value)
        {
            if (Value == null || Value == DBNull.Value)
            {
                return "NULL";
            }
            if (Value is byte[])
            {
                return "X'" + MySQL_Command.Hex_String((byte[])Value) + "'";
            }
            if (Value is bool)
            {
                return (bool)Value ? "1" : "0";
            }
            if (Value is DateTime)
            {
                // Invariant culture keeps the separators fixed whatever the current culture, and
                // the time keeps microseconds.
                return "'" + ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
            }
            // Any other value is written as quoted, escaped invariant text, so 1.5 becomes '1.5',
            // never '1,5'.
            return "'" + Escape(Convert.ToString(Value, CultureInfo.InvariantCulture)) + "'";
        }
    }
}
