using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DatabaseLibrary;
using DatabaseLibrary.MySQL;
using Xunit;
using RegUtils = FENVITO_Client_Update.FENVITO_ClientUpdate.RegUtils;

namespace FENVITO.Tests
{
    /// <summary>
    /// Runs the built program as a user would: under Mono with MONO_IOMAP=all, each run with its own HOME (a
    /// fresh registry, so fenvito.reg is imported) and its own program folder with the stand-ins, which is
    /// version 1.2.3.4.
    /// </summary>
    public class ClientUpdateTests : IDisposable
    {
        /// <summary>
        /// The build output, which holds the program, its libraries, fenvito.reg and
        /// FenvitoStub.exe.
        /// </summary>
        private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private const string Dialog = "^FENVITO Aktualisierung$";
        private const string Error = "^Fehler$";

        /// <summary>
        /// Unique per test instance, so runs never share a folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenvito-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Unique per tenant; it is both the tenant name's suffix and the value of the -m switch.
        /// MissingPrograms_ShowTheirErrors replaces it for a second tenant.
        /// </summary>
        private string db = "t" + Guid.NewGuid().ToString("N");

        public ClientUpdateTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Updater"));
            foreach (string file in Directory.GetFiles(bin))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            foreach (string name in new[] { "FENVITO_Main.exe", "FENVITO-Avenue.exe", "Updater/FENVITO_Aktualisierung.exe" })
            {
                File.Copy(Path.Combine(bin, "FenvitoStub.exe"), Path.Combine(dir, name));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes this test's tenant, named "Mandant " + db.
        /// </summary>
        private void AddTenant(string version, string minimum)
        {
            // Connects with an empty login and password to the local fenvito database that holds
            // the Mandanten table.
            DB_Connection conn = DB_Connection.Connect("127.0.0.1", 3306, "fenvito", "", "");
            string sql = conn.Bind("INSERT INTO Mandanten VALUES (@name, @db, '127.0.0.1', 3306, @version, @minimum, 'upd')",
                new[] { new Parameter("name", "Mandant " + db), new Parameter("db", db), new Parameter("version", version), new Parameter("minimum", minimum) });
            new MySQL_Command(sql, (MySQL_Connection)conn).ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Runs the program with the switches, pressing each key in the window whose caption goes before it.
        /// Gives the exit code and the process id.
        /// </summary>
        private int Run(string[] switches, out int pid, params string[] captionsAndKeys)
        {
            // Switches are joined with spaces, so each one must be free of spaces.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "FENVITO_Client_Update.exe " + string.Join(" ", switches));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            psi.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            // MONO_IOMAP=all lets mono resolve backslash and case-differing paths the way the
            // Windows program writes them.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(psi))
            {
                try
                {
                    // captionsAndKeys alternates caption and key, e.g. Dialog, "F2", Error,
                    // "Return" presses F2 in the update dialog and then Return in the error box.
                    for (int i = 0; i < captionsAndKeys.Length; i += 2)
                    {
                        Process xdotool = InfoDialogTests.PressKey(captionsAndKeys[i], captionsAndKeys[i + 1]);
                        // The first press gets up to 30 s to find its window; a timeout fails the
                        // test.
                        Finish(xdotool, 30000, "no window " + captionsAndKeys[i]);
                        // A key that came before the window took keys is pressed again while the window stays.
                        for (int again = 0; again < 5 && xdotool.ExitCode == 0; again++)
                        {
                            Thread.Sleep(1000);
                            xdotool = InfoDialogTests.PressKey(captionsAndKeys[i], captionsAndKeys[i + 1], false);
                            Finish(xdotool, 30000, "xdotool does not end");
                        }
                    }
                }
                finally
                {
                    // In finally, so the program is awaited or killed even when a key step failed.
                    Finish(program, 60000, "the program does not end");
                }
                // Read after exit; the tests expect it after -S in the main program's arguments.
                pid = program.Id;
                return program.ExitCode;
            }
        }

        private static void Finish(Process process, int milliseconds, string failure)
        {
            // A process that overruns is killed so it cannot outlive the test; the assertion still
            // fails.
            bool ended = process.WaitForExit(milliseconds);
            if (!ended)
            {
                process.Kill();
            }
            Assert.True(ended, failure);
        }

        /// <summary>
        /// The lines the stand-ins in the folder wrote, once one has written (or after a while).
        /// </summary>
        private string[] Started(string folder = "")
        {
            string file = Path.Combine(dir, folder, "started.txt");
            // Polls about 3 s for the file, then waits 200 ms more so a late line can land.
            for (int i = 0; i < 30 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            // No file gives an empty array, which the tests that expect no start check for.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Fact]
        public void SameVersion_StartsMainWithProcessId()
        {
            // Same version as the program, minimum below it, so no dialog appears and the main
            // program starts.
            AddTenant("1.2.3.4", "1.2.3");
            int pid;
            Assert.Equal(0, Run(new[] { "-m" + db }, out pid));
            Assert.Equal(new[] { "FENVITO_Main.exe\t-O\t-X\t-m" + db + "\t-S" + pid }, Started());
        }

        [Fact]
        public void WrongHost_StillFindsTenantNamedByM_UnknownTenantStartsAvenue()
        {
            AddTenant("1.2.3.4", "1.2.3");
            int pid;
            // The -h switch does not stop the -m name from finding the tenant, and it is passed on
            // unchanged.
            Assert.Equal(0, Run(new[] { "-m" + db, "-hnohost" }, out pid));
            Assert.Equal(new[] { "FENVITO_Main.exe\t-O\t-X\t-m" + db + "\t-hnohost\t-S" + pid }, Started());

            File.Delete(Path.Combine(dir, "started.txt"));
            // An unknown tenant starts FENVITO-Avenue, without -S.
            Assert.Equal(0, Run(new[] { "-mnosuch" }, out pid));
            Assert.Equal(new[] { "FENVITO-Avenue.exe\t-O\t-X\t-mnosuch" }, Started());
        }

        [Fact]
        public void Update_JaWithF2_StartsUpdater()
        {
            AddTenant("1.2.4", "1.2.3");
            int pid;
            Assert.Equal(0, Run(new[] { "-m" + db }, out pid, Dialog, "F2"));
            // The updater gets a product and version text, the tenant's update path and the
            // switches for the restart as one argument.
            Assert.Equal(new[] { "FENVITO_Aktualisierung.exe\tFENVITO-Avenue 1.2.04.1\tupd\t-m" + db + " -O -X" }, Started("Updater"));
            Assert.Empty(Started());
        }

        [Fact]
        public void Update_AbbrechenWithEscape_StartsNothingWithExitCode2()
        {
            AddTenant("1.2.4", "1.2.3");
            int pid;
            // Escape presses Abbrechen in the three-button dialog, so nothing starts and the exit
            // code is 2.
            Assert.Equal(2, Run(new[] { "-m" + db }, out pid, Dialog, "Escape"));
            Assert.Empty(Started());
            Assert.Empty(Started("Updater"));
        }

        [Fact]
        public void Upgrade_NeinWithEscape_StartsAvenueWithExitCode1()
        {
            AddTenant("1.2.4", "1.2.4");
            int pid;
            Assert.Equal(1, Run(new[] { "-m" + db }, out pid, Dialog, "Escape"));
            Assert.Equal(new[] { "FENVITO-Avenue.exe\t-O\t-X\t-m" + db }, Started());
        }

        [Fact]
        public void UpdaterOff_StartsMainWithoutCheck()
        {
            string reg = Path.Combine(dir, "fenvito.reg");
            // The folder's fenvito.reg is edited before the run imports it, turning Aktiv off, so
            // even a required update goes unchecked.
            File.WriteAllText(reg, File.ReadAllText(reg).Replace("\"Aktiv\"=dword:00000001", "\"Aktiv\"=dword:00000000"));
            AddTenant("1.2.4", "1.2.4");
            int pid;
            Assert.Equal(0, Run(new[] { "-m" + db }, out pid));
            Assert.Equal(new[] { "FENVITO_Main.exe\t-O\t-X\t-m" + db + "\t-S" + pid }, Started());
        }

        [Fact]
        public void MissingPrograms_ShowTheirErrors()
        {
            // Without the Updater folder, Ja leads to an error box, closed with Return, and the
            // exit code stays 0.
            Directory.Delete(Path.Combine(dir, "Updater"), true);
            AddTenant("1.2.4", "1.2.3");
            int pid;
            Assert.Equal(0, Run(new[] { "-m" + db }, out pid, Dialog, "F2", Error, "Return"));

            File.Delete(Path.Combine(dir, "FENVITO-Avenue.exe"));
            // A new name gives a second, separate tenant for the next run.
            db = "t" + Guid.NewGuid().ToString("N");
            AddTenant("1.2.4", "1.2.4");
            // With Avenue deleted, Nein leads to an error box instead of a start, and the exit
            // code stays 1.
            Assert.Equal(1, Run(new[] { "-m" + db }, out pid, Dialog, "Escape", Error, "Return"));
            Assert.Empty(Started());
        }

        [Fact]
        public void ExportFenvitoFile_IsReadBackByImportFile_WithoutStationKey()
        {
            string shipped = Path.Combine(bin, "fenvito.reg");
            string imported = Path.Combine(dir, "imported.reg");
            string exported = Path.Combine(dir, "exported.reg");
            // The imported file carries a non-empty StationKey; the checks expect the registry
            // value still empty and the export identical to the shipped file.
            File.WriteAllText(imported, File.ReadAllText(shipped).Replace("\"StationKey\"=\"\"", "\"StationKey\"=\"geheim\""));

            Assert.True(RegUtils.ImportFile(imported));
            Assert.Equal("", RegUtils.ReadValue(RegUtils.RegistryRootKeys.HKEY_CURRENT_USER, @"Software\Valnefen\FENVITO", "StationKey", null));
            Assert.True(RegUtils.ExportFenvitoFile(exported));
            Assert.Equal(File.ReadAllLines(shipped), File.ReadAllLines(exported));
        }
    }
}
