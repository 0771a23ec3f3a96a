/*
 * Wraps one native client handle. Open initialises it with reconnect and latin1, connects, records
 * the server's thread id and measures the server's clock offset with a SELECT NOW() through
 * MySQL_Command and MySQL_DataReader. State is Open while the handle is non-null; Close releases
 * it and can be repeated. Escape needs the open handle, and GetMySqlError refreshes LastError for
 * callers that build exceptions. The IDbConnection members for transactions, connection strings
 * and database changes throw.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using DatabaseLibrary.Misc;

namespace DatabaseLibrary.MySQL
{
    /// <summary>
    /// A connection through the MySQL C API. The C API's reconnect option is on, so that mysql_ping can
    /// reconnect after a lost connection (MySQL_Command retries a statement that way).
    /// </summary>
    internal unsafe class MySQL_Connection : DB_Connection, IDbConnection
    {
        /// <summary>
        /// The offset of the server's clock from the local one, taken when a connection opens.
        /// </summary>
        internal static TimeSpan ts = TimeSpan.Zero;

        /// <summary>
        /// null means closed; State and Escape go by it.
        /// </summary>
        internal void* handle = null;
        /// <summary>
        /// Traces every statement; sw, when set, gets them too.
        /// </summary>
        internal bool bSQL_Debug = false;
        internal StreamWriter sw = null;
        /// <summary>
        /// Set by GetMySqlError; Open passes it as the exception's ErrorCode.
        /// </summary>
        internal int LastError = 0;
        internal int ConnectionID = 0;
        /// <summary>
        /// Open sets it to the same thread id as ConnectionID.
        /// </summary>
        internal int ReconnectionID = 0;

        private readonly string server;
        private readonly uint port;
        private readonly string database;
        private readonly string user;
        private readonly string password;

        public MySQL_Connection(string Server, uint Port, string Database, string User, string Password)
        {
            server = Server;
            port = Port;
            database = Database;
            user = User;
            password = Password;
        }

        public string Server { get { return server; } }
        public uint Port { get { return port; } }
        public string Database { get { return database; } }
        public override ConnectionState State
        {
            get { return handle != null ? ConnectionState.Open : ConnectionState.Closed; }
        }

        public void Open()
        {
            // mysql_init with null allocates a new handle, which Close later frees with
            // mysql_close.
            handle = CPrototypes.mysql_init(null);
            // mysql_options reads the flag through a pointer, so it lives in a local for the
            // duration of the call.
            byte reconnect = 1;
            CPrototypes.mysql_options(handle, CPrototypes.MYSQL_OPT_RECONNECT, &reconnect);
            // The name is handed over as an ANSI C string and freed right after the call.
            IntPtr charset = Marshal.StringToHGlobalAnsi("latin1");
            CPrototypes.mysql_options(handle, CPrototypes.MYSQL_SET_CHARSET_NAME, (void*)charset);
            Marshal.FreeHGlobal(charset);
            // null marks failure; the error is read before Close because Close frees the handle
            // that holds it.
            if (CPrototypes.mysql_real_connect(handle, server, user, password, database, port, null, 0) == null)
            {
                string strError = GetMySqlError();
                Close();
                throw new FenvitoException(ErrMsg.NOT_CONNECTED + strError, LastError, DB_EXCEPTIONS.UnknownException);
            }
            // ReconnectionID starts equal to ConnectionID.
            ConnectionID = ReconnectionID = Convert.ToInt32(CPrototypes.mysql_thread_id(handle));
            // The offset is server time minus local time, e.g. server 12:00:05 against local
            // 12:00:00 gives +5 s; ts is static, so the last opened connection sets it for all.
            using (IDataReader reader = new MySQL_Command("SELECT NOW()", this).ExecuteReader())
            {
                reader.Read();
                ts = (DateTime)reader.GetValue(0) - DateTime.Now;
            }
        }

        /// <summary>
        /// The text of the last error; LastError gets its number.
        /// </summary>
        internal string GetMySqlError()
        {
            // Both calls report the last call on this handle, so this must run before any other C
            // API call on it.
            LastError = CPrototypes.mysql_errno(handle);
            return Marshal.PtrToStringAnsi(CPrototypes.mysql_error(handle));
        }

        public override void Close()
        {
            // Does nothing on a closed connection, so Dispose can follow Close.
            if (handle != null)
            {
                CPrototypes.mysql_close(handle);
                handle = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        internal override string Escape(string text)
        {
            if (handle == null)
            {
                throw new Exception(ErrMsg.NOT_CONNECTED);
            }
            // Latin1 bytes, so the escaped text matches what the marshaler later sends.
            byte[] from = CPrototypes.Latin1.GetBytes(text);
            // Every byte may be escaped to two, plus the terminating zero; e.g. 3 input bytes need
            // 7.
            byte[] to = new byte[from.Length * 2 + 1];
            ulong length = CPrototypes.mysql_real_escape_string(handle, to, from, (ulong)from.Length);
            // The returned length excludes the terminator, so only the escaped bytes are decoded.
            return CPrototypes.Latin1.GetString(to, 0, (int)length);
        }

        internal override IDbCommand CreateCommand(string Sql)
        {
            return new MySQL_Command(Sql, this);
        }

        public IDbCommand CreateCommand()
        {
            return new MySQL_Command("", this);
        }

        public string ConnectionString
        {
            get { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
            set { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        }

        public int ConnectionTimeout { get { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); } }

        public IDbTransaction BeginTransaction()
        {
            throw new Exception(ErrMsg.OP_NOT_SUPPORTED);
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            throw new Exception(ErrMsg.OP_NOT_SUPPORTED);
        }

        public void ChangeDatabase(string databaseName)
        {
            throw new Exception(ErrMsg.OP_NOT_SUPPORTED);
        }
    }
}
