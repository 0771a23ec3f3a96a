/*
 * Runs DatabaseLibrary against a live MariaDB server and checks what each call gives back or
 * throws. xUnit builds a new class instance for each test, so each test opens its own connection
 * in the field initializer and closes it in Dispose. The helper methods build commands on that
 * connection and fill a temporary table with three rows. The tests cover selecting into a
 * FenvitoDataTable and moving its current row with LocateEx2, passing parameters, affected-row
 * counts, memory use, errors, reconnecting and slow-statement logging.
 */
using System;
using System.Data;
using System.IO;
using DatabaseLibrary;
using DatabaseLibrary.Misc;
using DatabaseLibrary.MySQL;
using Xunit;

// The dialogs and the program's runs share one display and one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENVITO.Tests
{
    /// <summary>
    /// DatabaseLibrary against the MariaDB on 127.0.0.1:3306 (scripts/start-db.sh).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly DB_Connection conn = DB_Connection.Connect("127.0.0.1", 3306, "fenvito", "", "");

        public void Dispose()
        {
            conn.Close();
        }

        private MySQL_Command Command(string sql)
        {
            // The cast requires the connection from DB_Connection.Connect to be a
            // MySQL_Connection, or it throws InvalidCastException.
            return new MySQL_Command(sql, (MySQL_Connection)conn);
        }

        private void CreateTable()
        {
            // A temporary table is seen only by this connection and is dropped when it closes, so
            // tests cannot see each other's rows.
            Command("CREATE TEMPORARY TABLE t (id INT, name VARCHAR(20))").ExecuteNonQuery();
            Command("INSERT INTO t VALUES (1, 'Anna'), (2, 'Bernd'), (3, NULL)").ExecuteNonQuery();
        }

        [Fact]
        public void Select_FillsTable_LocateEx2MovesCurrentRow()
        {
            CreateTable();
            FenvitoDataTable table = conn.Select("SELECT id, name FROM t ORDER BY id");

            Assert.Equal(3, table.Rows.Count);
            // Select alone sets no current row here, so GetString yields an empty string.
            Assert.Equal("", table.GetString("name"));
            // With true the match ignores case, so "BERND" finds row 2.
            Assert.True(table.LocateEx2(new[] { "id", "name" }, new[] { "2", "BERND" }, true));
            Assert.Equal("2", table.GetString("id"));
            // With false the case-sensitive match fails, and the current row stays on Bernd.
            Assert.False(table.LocateEx2(new[] { "name" }, new[] { "BERND" }, false));
            Assert.Equal("Bernd", table.GetString("name"));
            Assert.True(table.LocateEx2(new[] { "id" }, new[] { "3" }, false));
            // Row 3's NULL name reads as an empty string.
            Assert.Equal("", table.GetString("name"));
        }

        [Fact]
        public void Parameters_ComeBackAsGiven()
        {
            byte[] data = { 0x00, 0x27, 0x5C, 0xFF };
            FenvitoDataTable table = conn.Select("SELECT @text AS t, @data AS d, @none AS n",
                new Parameter("text", "O'Brien \\ Größe"), new Parameter("data", data), new Parameter("none", null));

            // Empty key lists match the first row, which makes it the current row for GetString.
            Assert.True(table.LocateEx2(new string[0], new string[0], false));
            Assert.Equal("O'Brien \\ Größe", table.GetString("t"));
            Assert.Equal(data, (byte[])table.Rows[0]["d"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["n"]);
        }

        [Fact]
        public void ExecuteNonQuery_GivesAffectedRows()
        {
            CreateTable();
            // Rows 2 and 3 satisfy id > 1, so two rows are affected.
            Assert.Equal(2, Command("UPDATE t SET name = 'x' WHERE id > 1").ExecuteNonQuery());
            // COUNT(*) comes back boxed as a long, hence 3L.
            Assert.Equal(3L, Command("SELECT COUNT(*) FROM t").ExecuteScalar());
        }

        [Fact]
        public void ExecuteScalar_FreesTheStoredResult()
        {
            // Each result holds 10000 rows of 1000 bytes on the client, of which ExecuteScalar reads one value.
            string sql = "SELECT REPEAT('x', 1000) FROM seq_1_to_10000";
            // A first run before the measurement keeps one-time allocations out of the comparison.
            Command(sql).ExecuteScalar();
            long before = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
            for (int i = 0; i < 30; i++)
            {
                Assert.Equal(new string('x', 1000), Command(sql).ExecuteScalar());
            }
            // 100L << 20 is 100 MiB. Thirty kept results of about 10 MB each (10000 × 1000 bytes)
            // would be about 300 MB.
            Assert.True(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 - before < 100L << 20);
        }

        [Fact]
        public void WrongStatementKind_Throws()
        {
            CreateTable();
            // The message reports 3 affected rows because the UPDATE has no WHERE and changes
            // every row.
            Exception reader = Assert.Throws<Exception>(() => Command("UPDATE t SET name = 'y'").ExecuteReader());
            Assert.Contains("Aff.Rows=3", reader.Message);
            Assert.Throws<Exception>(() => Command("SELECT id FROM t").ExecuteNonQuery());
        }

        [Fact]
        public void BadSql_ThrowsFenvitoExceptionWithServerCode()
        {
            // 1064 is the server's syntax error code, and 1146 is its code for a missing table.
            FenvitoException reader = Assert.Throws<FenvitoException>(() => Command("SELEC 1").ExecuteReader());
            Assert.Equal(1064, reader.ErrorCode);
            FenvitoException nonQuery = Assert.Throws<FenvitoException>(() => Command("DELETE FROM no_such_table").ExecuteNonQuery());
            Assert.Equal(1146, nonQuery.ErrorCode);
        }

        [Fact]
        public void KilledDuringQuery_ReconnectsOnceAndRetries()
        {
            MySQL_Connection victim = (MySQL_Connection)conn;
            // A second connection kills this one 500 ms into the one-second SLEEP, while the query
            // is still running.
            System.Threading.Thread kill = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(500);
                DB_Connection killer = DB_Connection.Connect("127.0.0.1", 3306, "fenvito", "", "");
                new MySQL_Command("KILL " + victim.ConnectionID, (MySQL_Connection)killer).ExecuteNonQuery();
                killer.Close();
            });
            kill.Start();

            // The rerun SLEEP finishes and returns 0, and the command reconnects with a new
            // connection ID.
            Assert.Equal(0L, Command("SELECT SLEEP(1)").ExecuteScalar());
            kill.Join();
            Assert.NotEqual(victim.ConnectionID, victim.ReconnectionID);
        }

        [Fact]
        public void SlowStatement_IsLogged()
        {
            Log.LogFile = Path.GetTempFileName();
            try
            {
                // Lasts just over three seconds, long enough to be logged as slow.
                Command("SELECT SLEEP(3.1)").ExecuteScalar();
                Assert.Contains("SELECT SLEEP(3.1)", File.ReadAllText(Log.LogFile));
            }
            finally
            {
                File.Delete(Log.LogFile);
                // Clearing LogFile stops later tests from writing to the deleted file.
                Log.LogFile = null;
            }
        }
    }
}
