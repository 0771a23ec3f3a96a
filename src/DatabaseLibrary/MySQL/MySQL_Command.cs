/*
 * Runs SQL text against a native MySQL connection handle behind the IDbCommand interface, with no
 * parameters or transactions. The reader and non-query paths follow the same steps: check that the
 * connection is open, optionally trace and log the statement, ping the server if this command has
 * been idle for over an hour, send the text with mysql_real_query, then use mysql_store_result and
 * the field count to return a reader or an affected-row count, or to throw. Both paths end in
 * Profiler, which records statements slower than three seconds either to the shared log file
 * opened by the static constructor or to the library logger. Data-changing statements run as
 * non-queries are counted for callers through Get_TDCC_Counter and Reset_TDCC_Counter.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using DatabaseLibrary.Misc;
using Microsoft.Win32;
using System.IO;
namespace DatabaseLibrary.MySQL
{
    internal partial class MySQL_Command : System.Data.IDbCommand
    {

        #region Fields

        /// <summary>
        /// The command text is sent verbatim as the query. It starts empty rather than null so that
        /// the length checks in both execute paths work before CommandText is set.
        /// </summary>
        private string query="";

        /// <summary>
        /// Seconds of idle time after which Stamp_n_Ping checks the server before the next
        /// statement; 3600 seconds is one hour.
        /// </summary>
        private const int TIMEOUT_FOR_PING = 3600;
        /// <summary>
        /// A value of -1 means there is no count yet. Both execute paths reset it to -1, and only a
        /// successful non-query that returns no columns stores a real value.
        /// </summary>
        private int affected_rows = -1;
        /// <summary>
        /// Time of the last statement sent through this command, refreshed by Stamp_n_Ping. It
        /// starts at construction, so a new command does not ping on its first use.
        /// </summary>
        private DateTime timestamp = DateTime.Now;

        /// <summary>
        /// Capacity of the history queue; once it holds 16 statements, enqueue drops the oldest
        /// before adding a new one.
        /// </summary>
        private const int maxQueueSize = 16;
        Queue<string> cmdQueue = new Queue<string>(maxQueueSize);
        internal bool bTryToCancel = false;

        //for mysql commands
        private uint warning_count;  // per statement warning count 

        /// <summary>
        /// Incremented by _ExecuteNonQuery for statements whose leading keyword marks them as
        /// data-changing. Nothing here decrements it; only Reset_TDCC_Counter sets it back to zero.
        /// </summary>
        private int inTransactionDataChangeCmd_Counter;

        /// <summary>
        /// Shared by all instances. It is set at most once by the static constructor, and Profiler
        /// sets it to null after a failed write.
        /// </summary>
        static StreamWriter sw = null;
        #endregion
        #region Dispose

        private bool bDisposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the slow-query log only when the current user's registry key names one of certain
        /// servers or has LogSlowQueries set to "1". Any failure is traced and leaves sw null; with
        /// the logger offline, that makes Profiler return at once.
        /// </summary>
        static MySQL_Command()
        {
            Microsoft.Win32.RegistryKey regKey = null;
            try
            {
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Valnefen\Fenvito");
                if (regKey != null)
                {
                    string server = regKey.GetValue("Server", "").ToString();
                    string logSlowQueries = regKey.GetValue("LogSlowQueries", "0").ToString();
                    if (server != null && (server.StartsWith("172.16.2.") ||
                        server.StartsWith("172.16.3.") ||
                        server=="db.corp.example" || 
                        logSlowQueries=="1"))
                    {
                        FileStream logStream = null;
                        // Tries files numbered 1 to 9 for today's date, opened for appending with
                        // read sharing. If one cannot be opened, for example because another
                        // writer holds it, the next number is tried. A failure on number 9 is
                        // rethrown to the outer catch.
                        for (int n = 1; n < 10; n++)
                        {
                            try
                            {
                                logStream =
                                    new FileStream(
                                        System.IO.Path.GetTempPath() + "ZpAv_Log_" + DateTime.Now.ToString("yyyy-MM-dd") + "_" + n + ".txt", FileMode.Append, FileAccess.Write, FileShare.Read);
                                break;
                            }
                            catch (Exception e)
                            {
                                if (n == 9)
                                {
                                    throw e;
                                }
                            }
                        }  
                        sw = new System.IO.StreamWriter(logStream);
                        // AutoFlush makes each line reach the file as soon as it is written, so
                        // nothing is lost if the process ends without closing the writer.
                        sw.AutoFlush = true;
                        sw.WriteLine("--- " + DateTime.Now.Add(DatabaseLibrary.MySQL.MySQL_Connection.ts).ToString() + " ---");
                    }
                }
               
            }
            catch (Exception ec)
            {
                Trace.WriteLine("EXC: " + ec.Message, "SQL_Prf");
                sw = null;
            }
            finally
            {
                // The key is closed in finally, so it is released whether or not logging was set
                // up.
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        public MySQL_Command()
        {
        }

        public MySQL_Command(string cmdText)
        {
            this.query = cmdText;
        }

        /// <summary>
        /// Only this constructor and the Connection setter attach a connection; without one, every
        /// execute call throws "not connected".
        /// </summary>
        public MySQL_Command(string cmdText, MySQL_Connection Connection)
        {
            this.query = cmdText;
            connection = Connection;
        }

        private MySQL_Connection connection;
        /// <summary>
        /// Off by default, so enqueue records nothing unless a caller turns it on.
        /// </summary>
        internal bool EnableCmdQueue = false;

        /// <summary>
        /// not supported yet!
        /// </summary>
        public MySQL_Command(string cmdText, MySQL_Connection connection, System.Data.IDbTransaction transaction)
        {
            // This constructor always throws, so a command cannot be created with a transaction.
            throw new Exception(ErrMsg.OP_NOT_SUPPORTED);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Dispose only drops the connection reference and does not close the connection. Repeated
        /// calls return early.
        /// </summary>
        public void Dispose()
        {
            if (bDisposed == true)
            {
                return;
            }

            this.connection = null;

            bDisposed = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns -1 until a non-query has completed without a result set.
        /// </summary>
        public long AffectedRows { get { return affected_rows; } }
        public uint WarningCount { get { return this.warning_count; } }

        #endregion Properties

        #region Public Methods

        public static string Hex_String(byte[] buffer)
        {
            return _Hex_String(buffer);
        }

        public MySQL_DataReader ExecuteReaderEx()
        {
            return this._ExecuteReader();
        }

        /// <summary>
        /// Returns a reader over the stored result of a row-returning statement. A statement that
        /// yields no columns, or any error, ends in an exception instead of an empty reader.
        /// </summary>
        private unsafe MySQL_DataReader _ExecuteReader()
        {
            // A cancel request left over from an earlier call is cleared before the new statement
            // starts.
            bTryToCancel = false;

            // The handle is checked as a raw pointer value; a zero handle or a connection that is
            // not Open stops the call before anything is logged or sent.
            if (connection == null || (ulong)connection.handle == 0 || (connection.State != ConnectionState.Open))
            {
                Trace.WriteLine("Not connected.", "MySQL");
                throw new Exception(ErrMsg.NOT_CONNECTED);
            }
            Stopwatch stopWatch = null;

            long ticks1 = DateTime.Now.Ticks;
            long ticks2 = 0;
            long ticks3 = 0;
            long ticks4 = 0;
            try
            {

                affected_rows = -1;

                if (connection.bSQL_Debug)
                {
                    // For example, a 500-character query with "blob" in its first 300 characters
                    // is traced as 300 characters, and the connection log gets "..." appended.
                    // Without "blob", it is logged in full, because only text over 10000
                    // characters is cut.
                    int orig = query.Length;
                    int len = orig;
                    if (len > 300)
                    {
                        bool bIsBlob = query.IndexOf("blob", 0, 300) != -1 || (query.IndexOf("BLOB", 0, 300) != -1);
                        if (bIsBlob)
                        {
                            len = 300;
                        }
                        else if (len > 10000)
                        {
                            len = 10000;
                        }

                        string tmpstr = query.Substring(0, len);
                        Trace.WriteLine(tmpstr, "SQL");
                        enqueue(tmpstr);
                        try
                        {
                            if (connection.sw != null)
                            {
                                connection.sw.Write(query.Substring(0, len));
                                if (len < orig)
                                {
                                    connection.sw.Write("...");
                                }
                                connection.sw.WriteLine(";\r\n");
                            }
                        }
                        catch
                        {
                        }

                    }
                    else
                    {
                        Trace.WriteLine(query, "SQL");
                        enqueue(query);
                        try
                        {
                            if (connection.sw != null)
                            {
                                connection.sw.WriteLine(query + ";\r\n");
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Runs before the send, so a connection idle for over an hour is checked and the
                // timestamp refreshed on every call.
                Stamp_n_Ping();

                // Counts retries after connection errors. The first two such failures each lead to
                // a ping and a resend; the third has errorChecker at 2, which is greater than 1,
                // so the call throws. That allows at most three attempts.
                int errorChecker = 0;
                do
                {
                    ticks2 = DateTime.Now.Ticks;

                    // send mysql-querystring
                    if (CPrototypes.mysql_real_query(connection.handle, query, (uint)query.Length) == 0)
                    {
                        break;
                    }
                    else
                    {
                        
                        ticks3 = DateTime.Now.Ticks;
                        string strError = connection.GetMySqlError();
                        if (connection.bSQL_Debug)
                        {
                            Trace.WriteLine("Error: " + strError, "SQL");
                        }
                        // Only the codes from CANT_SEND_QUERY_TO_SERVER up to
                        // CANT_CONNECT_TO_SERVER and the two lost-connection codes qualify for a
                        // retry. Any other error throws at once as a wrong query.
                        if (((connection.LastError >= (int)MySQL_Error.CANT_SEND_QUERY_TO_SERVER && connection.LastError <= (int)MySQL_Error.CANT_CONNECT_TO_SERVER) || connection.LastError == (int)MySQL_Error.LOST_CONNECTION_TO_SERVER || connection.LastError == (int)MySQL_Error.LOST_CONNECTION_TO_SERVER_DURING_QUERY) == false || errorChecker > 1)
                        {
                            throw new FenvitoException(ErrMsg.WRONG_QUERY + strError, connection.LastError, DB_EXCEPTIONS.UnknownException);
                        }
                        errorChecker++;
                        int mysqlError = 0;
                        // A failed ping is followed by a second ping. Only if both fail, or the
                        // handle causes a NullReferenceException, does mysqlError stay nonzero, so
                        // the connection is closed and a lost-connection exception is thrown.
                        try
                        {
                            int pingRC = CPrototypes.mysql_ping(connection.handle);
                            if (pingRC != 0)
                            {
                                mysqlError = CPrototypes.mysql_errno(connection.handle);
                                Trace.WriteLine("Ping1 Error = " + pingRC + " / " + mysqlError, "SQL");
                            }

                            if (mysqlError != 0)
                            {
                                pingRC = CPrototypes.mysql_ping(connection.handle);
                                if (pingRC != 0)
                                {
                                    mysqlError = CPrototypes.mysql_errno(connection.handle);
                                    Trace.WriteLine("Ping2 Error = " + pingRC + " / " + mysqlError, "SQL");
                                }
                                else
                                {
                                    mysqlError = 0;
                                }
                            }
                        }
                        catch (NullReferenceException)
                        {
                            // int.MinValue simply marks the failure as nonzero so that it takes
                            // the close-and-throw branch below.
                            mysqlError = int.MinValue;
                        }

                        if (mysqlError != 0)
                        {
                            connection.Close();
                            throw new FenvitoException(ErrMsg.NOT_CONNECTED + strError, connection.LastError, DB_EXCEPTIONS.LostConnectionException);
                        }

                        // After a successful ping the server thread id may differ from before, so
                        // it is recorded on the connection as ReconnectionID before the loop
                        // resends the query.
                        uint connectionID = CPrototypes.mysql_thread_id(connection.handle);
                        Trace.WriteLine("New ConnectionID=" + connectionID, "SQL");
                        connection.ReconnectionID = Convert.ToInt32(connectionID);
                    }
                }
                while (true);
                ticks3 = DateTime.Now.Ticks;
                void* res_ptr = CPrototypes.mysql_store_result(connection.handle);
                ticks4 = DateTime.Now.Ticks;
                // A non-null result set is handed to the reader, which receives this command as
                // well; it is not freed here.
                if ((ulong)res_ptr != 0)
                {
                    return new MySQL_DataReader(res_ptr, connection, this);
                }
                if (CPrototypes.mysql_errno(connection.handle) != 0)
                {
                    string strError = connection.GetMySqlError();
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.ERROR + strError);
                }
                uint uiFieldCount = CPrototypes.mysql_field_count(connection.handle);
                if (connection.bSQL_Debug)
                {
                    Trace.WriteLine(
                        "Field count: " + uiFieldCount.ToString(),
                        "SQL");
                }
                // A field count of zero means the statement ran but produces no columns, for
                // example an UPDATE, so it throws with the affected-row count in the message.
                if (uiFieldCount == 0)
                {
                    uint affectedRows = CPrototypes.mysql_affected_rows(connection.handle);
                    string strError = " Die SQL-Anweisung lieferte keine Daten " + "(Aff.Rows=" + affectedRows + ").";
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.ERROR + strError);
                }
                if (CPrototypes.mysql_errno(connection.handle) != 0)
                {
                    string strError = connection.GetMySqlError();
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.ERROR + strError);
                }
                else
                {
                    string strError = " Die SQL-Anweisung lieferte keine Daten " + "(Fieldcount=" + uiFieldCount + ").";
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.ERROR + strError);
                }
            }
            finally
            {
                // Runs on success and on every exception, so failed slow statements are also
                // timed.
                Profiler(query, stopWatch, ticks1, ticks2, ticks3, ticks4);
            }
        }

        public int ExecuteNonQuery()
        {
            return this._ExecuteNonQuery();
        }

        /// <summary>
        /// Writes one line per statement that took over 3000 ms from ticks1. Any exception is
        /// reported to the same target and not rethrown, so profiling can never fail a statement.
        /// </summary>
        private void Profiler(string Query, Stopwatch StopWatch, long ticks1, long ticks2, long ticks3, long ticks4)
        {
            bool loggerOffline = DatabaseLibrary.Misc.Log.LoggerOffline;

            // Returns early only when there is no shared file and the logger is offline; with the
            // logger online, slow statements are recorded even without the file.
            if (sw == null && loggerOffline)
            {
                return;
            }
            
            try
            {
                if (StopWatch != null)
                {
                    StopWatch.Stop();
                }

                long elapsedTicks = DateTime.Now.Ticks - ticks1;
                long elapsedMs = elapsedTicks / TimeSpan.TicksPerMillisecond;
                if (elapsedMs > 3000)
                {
                    // The three phases are: time before sending (debug logging and the ping), time
                    // spent in mysql_real_query, and time spent in mysql_store_result, each in
                    // milliseconds.
                    long val1 = (ticks2 - ticks1) / TimeSpan.TicksPerMillisecond;
                    long val2 = (ticks3 - ticks2) / TimeSpan.TicksPerMillisecond;
                    long val3 = (ticks4 - ticks3) / TimeSpan.TicksPerMillisecond;


                    int l = query.Length;
                    string qs = query;
                    // For example, a 500-character query becomes its first 148 characters, " .. ",
                    // and its last 148 characters. That is 300 characters, so the line stays
                    // short.
                    if (l > 300)
                    {
                        qs = qs.Substring(0, 148) + " .. " + qs.Substring(l - 148, 148);
                    }
                    qs = qs.Replace("\n", "").Replace('\r', ' ');


                    string connString = string.Format("{0}@{1}:{2} [{3}] ",
                        connection.Database, connection.Server, connection.Port,
                        connection.ConnectionID);

                    // The start time is the current time shifted by MySQL_Connection.ts, minus the
                    // elapsed ticks. The offline format omits the date because the file name
                    // already carries it.
                    DateTime startTime = DateTime.Now.Add(MySQL_Connection.ts).Subtract(new TimeSpan(elapsedTicks));
                    string result = startTime.ToString(loggerOffline ? "HH:mm:ss.fff" : "yyyy-MM-ddTHH:mm:ss.fff") + " {" + elapsedMs + "," + val1 + "," + val2 + "," + val3 + "} " + connString + qs;

                    if (loggerOffline)
                    {
                        Trace.WriteLine(result, "SQL_Prf");
                        sw.WriteLine(result);
                    }
                    else
                    {
                        DatabaseLibrary.Misc.Log.Logger(result);
                    }

                }
            }
            catch (Exception e)
            {

                // On failure the message is written to the file once, and then sw is set to null
                // so later calls stop writing to it.
                if (loggerOffline)
                {
                    try
                    {
                        sw.WriteLine(e.Message);
                        sw = null;
                    }
                    catch
                    {
                    }
                }
                else 
                { 
                    DatabaseLibrary.Misc.Log.Logger(e.Message);
                }
            }
        }

        /// <summary>
        /// If more than TIMEOUT_FOR_PING seconds have passed since the last statement, the server
        /// is pinged until it answers. A connection that still fails raises a lost-connection
        /// exception with the idle seconds in the message.
        /// </summary>
        private unsafe void Stamp_n_Ping()
        {
            double d = DateTime.Now.Subtract(timestamp).TotalSeconds;
            if (d > TIMEOUT_FOR_PING)
            {
                int error;
                if (connection.bSQL_Debug)
                {
                    Trace.WriteLine("*** MySQL PING ***");
                }
                int counter = 0;
                // Counter runs from 0 to 5, so there are at most six pings, each failure followed
                // by a 200 ms sleep: about 1.2 s before giving up.
                do
                {
                    error = CPrototypes.mysql_ping(connection.handle);
                    if (error == 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(200);
                    counter++;
                } while (counter <= 5);
                if (error != 0)
                {
                    object[] args = { d.ToString("N") };
                    throw new FenvitoException(Sprachtools2.Translate("Die Datenbankverbindung wurde unterbrochen und konnte nicht wieder hergestellt werden.\r\n\r\nPING-Fehler (TDiff: {0} sec)", args), error, DB_EXCEPTIONS.LostConnectionException);
                }
            }
            // Reached only when no exception was thrown, so a failed ping leaves the old timestamp
            // and the next call pings again.
            timestamp = DateTime.Now;
        }
        /// <summary>
        /// Callers read this to learn how many data-changing non-queries ran since the last reset.
        /// </summary>
        internal int Get_TDCC_Counter()
        {
            return inTransactionDataChangeCmd_Counter;
        }
        internal void Reset_TDCC_Counter()
        {
            inTransactionDataChangeCmd_Counter = 0;
        }

        /// <summary>
        /// Runs a statement that must not return rows and returns its affected-row count. A result
        /// set counts as an error, and connection-loss errors also close the connection.
        /// </summary>
        private unsafe int _ExecuteNonQuery()
        {
            if (connection == null || (ulong)connection.handle == 0 || (connection.State != ConnectionState.Open))
            {
                Trace.WriteLine("Not connected.", "MySQL");
                throw new Exception(ErrMsg.NOT_CONNECTED);
            }

            int queryLength = query.Length;
            // Only the first ten characters are upper-cased and then stripped of leading spaces
            // and tabs. For example, "  update t set" becomes "UPDATE T", which matches "UPDATE ".
            // The trailing space in each keyword keeps a prefix such as "UPDATED" from matching.
            string qq = query.Substring(0, queryLength<10?queryLength:10).ToUpper().TrimStart(trimmy);
            if (qq.StartsWith("INSERT ") ||
                qq.StartsWith("DELETE ") ||
                qq.StartsWith("REPLACE ") ||
                qq.StartsWith("TRUNCATE ") ||
                qq.StartsWith("UPDATE ") ||
                qq.StartsWith("ALTER ") ||
                qq.StartsWith("CREATE ") ||
                qq.StartsWith("DROP ") ||
                qq.StartsWith("RENAME "))
            {
                inTransactionDataChangeCmd_Counter++;
            }

            Stopwatch stopWatch = null;
            long ticks1 = DateTime.Now.Ticks;
            long ticks2 = 0;
            long ticks3 = 0;
            long ticks4 = 0;
            try
            {
                affected_rows = -1;

                if (connection.bSQL_Debug)
                {
                    int orig = queryLength;
                    int len = orig;
                    // Same truncation as the reader path, but with a 100-character limit for text
                    // mentioning blob in its first 100 characters.
                    if (len > 100)
                    {
                        bool bIsBlob = query.IndexOf("blob", 0, 100) != -1 || (query.IndexOf("BLOB", 0, 100) != -1);
                        if (bIsBlob)
                        {
                            len = 100;
                        }
                        else if (len > 10000)
                        {
                            len = 10000;
                        }

                        string tmpstr = query.Substring(0, len);
                        Trace.WriteLine(tmpstr, "SQL");
                        enqueue(tmpstr);
                        try
                        {
                            if (connection.sw != null)
                            {
                                connection.sw.Write(query.Substring(0, len));
                                if (len < orig)
                                {
                                    connection.sw.Write("...");
                                }
                                connection.sw.WriteLine(";\r\n");
                            }
                        }
                        catch
                        {
                        }

                    }
                    else
                    {
                        Trace.WriteLine(query, "SQL");
                        enqueue(query);
                        try
                        {
                            if (connection.sw != null)
                            {
                                connection.sw.WriteLine(query + ";\r\n");
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                Stamp_n_Ping();

                ticks2 = DateTime.Now.Ticks;

                // Unlike the reader path, a failed send is not retried; the error goes straight to
                // the catch below.
                int errorCode = CPrototypes.mysql_real_query(connection.handle, query, (uint)query.Length);
                if (errorCode != 0)
                {
                    ticks3 = DateTime.Now.Ticks;
                    string strError = connection.GetMySqlError();
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new FenvitoException(ErrMsg.WRONG_QUERY + strError, CPrototypes.mysql_errno(connection.handle), DB_EXCEPTIONS.UnknownException);
                }


                ticks3 = DateTime.Now.Ticks;
                void* res_ptr = CPrototypes.mysql_store_result(connection.handle);
                ticks4 = DateTime.Now.Ticks;
                // A statement that produced a result set is freed at once and reported as an
                // error, since this path has no reader to return it through.
                if ((ulong)res_ptr != 0)
                {
                    CPrototypes.mysql_free_result(res_ptr);
                    string strError = connection.GetMySqlError();
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error(Nonquery): " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.NONQUERY_ERROR + strError);
                }
                if (CPrototypes.mysql_errno(connection.handle) != 0)
                {
                    string strError = connection.GetMySqlError();
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine("Error: " + strError, "SQL");
                    }
                    throw new Exception(ErrMsg.ERROR + strError);
                }

                // Stored for the WarningCount property, so it reflects only the most recent
                // successful non-query.
                this.warning_count = CPrototypes.mysql_warning_count(connection.handle);
                if (warning_count > 0 && connection.bSQL_Debug)
                {
                    Trace.WriteLine("Warning count: " + warning_count.ToString(), "SQL");
                }

                uint fieldCount = CPrototypes.mysql_field_count(connection.handle);
                // With no columns, the affected-row count from the server becomes both the return
                // value and AffectedRows.
                if (fieldCount == 0)
                {
                    affected_rows = (int)CPrototypes.mysql_affected_rows(connection.handle);
                    if (connection.bSQL_Debug && affected_rows!=0)
                        Trace.WriteLine("Affected rows: " + affected_rows.ToString()
                   , "SQL");
                    return this.affected_rows;
                }
                else
                {
                    if (connection.bSQL_Debug)
                    {
                        Trace.WriteLine(
                            "Field count: " + fieldCount.ToString(),
                            "SQL");
                    }
                    // Columns without a result set return 0 and leave AffectedRows at -1.
                    return 0;
                }
            }
            catch (Exception e)
            {
                // Uses connection.LastError rather than the caught exception, closing the
                // connection for the same error codes the reader path retries. The exception is
                // then rethrown.
                if (((connection.LastError >= (int)MySQL_Error.CANT_SEND_QUERY_TO_SERVER && connection.LastError <= (int)MySQL_Error.CANT_CONNECT_TO_SERVER) || connection.LastError == (int)MySQL_Error.LOST_CONNECTION_TO_SERVER || connection.LastError == (int)MySQL_Error.LOST_CONNECTION_TO_SERVER_DURING_QUERY))
                {
                    connection.Close();
                }
                throw e;
            }
            finally
            {
                Profiler(query, stopWatch,ticks1,ticks2,ticks3,ticks4);
            }
        }
        /// <summary>
        /// Records a statement only when EnableCmdQueue is set, keeping at most maxQueueSize
        /// entries in arrival order.
        /// </summary>
        private void enqueue(string s)
        {
            if (EnableCmdQueue)
            {
                if (cmdQueue.Count == maxQueueSize)
                {
                    cmdQueue.Dequeue();
                }
                cmdQueue.Enqueue(s);
            }
        }

        /// <summary>
        /// Returns the recorded statements oldest first as a new list, or null rather than an empty
        /// list when nothing was recorded.
        /// </summary>
        internal List<string> queue2list()
        {
            if (cmdQueue.Count != 0)
            {
                return new List<string>(cmdQueue.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Sets the flag under a lock on this command; _ExecuteReader clears it again at the start
        /// of each call.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                this.bTryToCancel = true;
            }
        }

        public System.Data.IDbDataParameter CreateParameter()
        {
            throw new Exception(ErrMsg.OP_NOT_SUPPORTED);
        }

        public System.Data.IDataReader ExecuteReader()
        {
            return this._ExecuteReader();
        }

        /// <summary>
        /// The behavior argument is ignored and the plain reader is returned.
        /// </summary>
        public System.Data.IDataReader ExecuteReader(System.Data.CommandBehavior behavior)
        {
            return this.ExecuteReader();
        }

        /// <summary>
        /// Reads the first row and returns its first column. The using block disposes the reader
        /// before returning, including when GetValue throws.
        /// </summary>
        public object ExecuteScalar()
        {
            using (System.Data.IDataReader dr = this._ExecuteReader())
            {
                if (dr != null)
                {
                    dr.Read();
                    return dr.GetValue(0);
                }
            }
            return null;
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Only spaces and tabs are trimmed when classifying statements, so other leading
        /// whitespace prevents a match.
        /// </summary>
        static private char[] trimmy = new char[] { ' ', '\t' };
        #endregion

        #region Public Properties

        public string CommandText
        {
            get { return query; }
            set
            {
                query = value;
            }
        }

        public int CommandTimeout
        {
            // Always 30; values assigned are discarded, and nothing here applies a timeout to the
            // native call.
            get { return 30; }
            set { }
        }

        public System.Data.CommandType CommandType
        {
            get { return System.Data.CommandType.Text; }
            set { }
        }

        public System.Data.IDbConnection Connection
        {
            get { return connection; }
            // A connection of another type becomes null through the as cast, so the next execute
            // call throws "not connected".
            set { connection = value as MySQL_Connection; }
        }

        public System.Data.IDataParameterCollection Parameters
        {
            get { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        }

        public System.Data.IDbTransaction Transaction
        {
            // Always null, and assignments are ignored, since transactions are not tracked by this
            // command.
            get { return null; }
            set { }
        }

        public System.Data.UpdateRowSource UpdatedRowSource
        {
            get { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
            set { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        }

        #endregion
    }

}
