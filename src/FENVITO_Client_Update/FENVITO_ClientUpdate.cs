/*
 * Decides at startup whether the installed FENVITO_Main.exe fits the versions stored for the
 * selected tenant, then starts FENVITO_Main.exe, FENVITO-Avenue.exe or an updater. The constructor
 * first makes sure the registry holds the connection values, importing fenvito.reg if not. The
 * form's Shown event then runs Start, which loads the tenant table, locates the tenant from
 * command-line switches or registry values and hands over to UpdateCheck. UpdateCheck encodes all
 * versions as integers, classifies the difference as a Status, and either launches the client at
 * once or asks through InfoDialog and launches the updater. Start ends with Application.Exit, and
 * Environment.ExitCode carries the outcome, while RegUtils reads and writes the plain .reg text
 * format used for fenvito.reg.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Security;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using WindowsControlLibrary;
using DatabaseLibrary;
using Mandanten;


namespace FENVITO_Client_Update
{
    /// <summary>
    /// Form that shows a short "check running" label while Start does all the work from its Shown
    /// handler, then ends the application.
    /// </summary>
    public class FENVITO_ClientUpdate : Form
    {
        #region Konstanten und Felder

        /// <summary>
        /// Base key under HKEY_CURRENT_USER; the trailing backslash lets subkeys such as
        /// "Mandant\\" and "Updater" be appended by plain concatenation.
        /// </summary>
        static string zp_keyname = @"Software\Valnefen\FENVITO\";

        uint def_port = 3306;
        /// <summary>
        /// Passed by ref to MandantList.Generate, which may set it; it is closed right after
        /// loading and again, if still open, on form closing and application exit.
        /// </summary>
        DB_Connection mandConn;

        /// <summary>
        /// Filled and searched in Start; UpdateCheck reads tenant columns from it with GetString
        /// and no row argument, so it relies on Start having located the tenant first.
        /// </summary>
        FenvitoDataTable zdtMandanten;
        #endregion

        #region Constructor

        /// <summary>
        /// C'tor
        /// </summary>
        public FENVITO_ClientUpdate()
        {
            // Also wires the Shown and FormClosing handlers, so Start only runs once the form is
            // displayed.
            InitializeComponent();

            if (DesignMode)
                return;

            // Covers the case where the application ends without the form's FormClosing handler
            // closing the connection.
            Application.ApplicationExit += Application_ThreadExit;

            // Runs before the form is shown, so Start already reads the values that fenvito.reg
            // may have supplied.
            Regschlüssel();
        }

        #endregion

        #region Events

        /// <summary>
        /// Application Thread wird beendet
        /// </summary>
        void Application_ThreadExit(object sender, EventArgs e)
        {
            Trace.WriteLine("Thread Exit");
            // Both this handler and FormClosing may run, so the connection is closed only while it
            // is still open.
            if (mandConn != null && mandConn.State == System.Data.ConnectionState.Open)
                mandConn.Close();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the UI thread from the Shown event; finds the tenant and hands over to
        /// UpdateCheck or StarteFenvitoAvenue, then always exits the application.
        /// </summary>
        void Start()
        {
            // Lets the form and its label paint before the blocking database and registry work
            // begins.
            System.Windows.Forms.Application.DoEvents();

            // Any exception is only traced, with no message to the user; Application.Exit below
            // still runs.
            try
            {
                // --- Einstellungen ---
                //
                // aus der Registry auslesen
                RegistryKey regMandSys = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname);
                // CreateSubKey opens or creates the key, so a first run gets empty defaults from
                // GetValue instead of a null key.
                RegistryKey regMand = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname + "Mandant\\");

                // Login and password are both taken from one string: the login gets the characters
                // whose running counter z is even, i.e. the even indexes.
                int z = 0;
                StringBuilder dbLoginB = new StringBuilder();
                string dbLogin = "DB_CREDENTIALS_PLACEHOLDER";
                foreach (char c in dbLogin.ToCharArray())
                {
                    if (z++ % 2 == 0)
                        dbLoginB.Append(c);
                }
                // After the first loop z equals the string length, plus one here, so the second
                // loop takes the even indexes for an even length and the odd indexes for an odd
                // length.
                z++;
                StringBuilder dbPasswordB = new StringBuilder();
                foreach (char c in dbLogin.ToCharArray())
                {
                    if (z++ % 2 == 1)
                        dbPasswordB.Append(c);
                }
                // Cuts the login to six characters; if it is shorter, StringBuilder pads it with
                // '\0' characters.
                dbLoginB.Length = 6;

                // The login is lowercased and the password uppercased before use; the connection
                // is opened through the ref argument and closed right below.
                zdtMandanten = MandantList.Generate(dbLoginB.ToString().ToLower(), dbPasswordB.ToString().ToUpper(), false, "", ref mandConn);

                if (mandConn != null && mandConn.State == System.Data.ConnectionState.Open)
                    mandConn.Close();


                // Kommandozeile auswerten
                // Mandanten suchen
                List<String> keys = new List<String>();
                // Parallel lists: the column name at each index in keys pairs with the search
                // value at the same index in vals.
                List<String> vals = new List<String>();

                // Index 0 is the program path, which normally matches none of the switches;
                // StartsWith is case-sensitive, so "-P" is the port and "-p" is ignored.
                foreach (string s in Environment.GetCommandLineArgs())
                {
                    // Example: "-mfirma" adds the pair aDbName = "firma"; a switch given twice
                    // adds two pairs.
                    if (s.StartsWith("-m")) // Datenbankname aus Kommandozeile lesen
                    {
                        keys.Add("aDbName");
                        vals.Add(s.Substring(2));
                    }
                    else if (s.StartsWith("-h"))
                    {
                        keys.Add("aHostname_IP");
                        vals.Add(s.Substring(2));
                    }
                    else if (s.StartsWith("-P"))
                    {
                        keys.Add("Port");
                        vals.Add(s.Substring(2));
                    }
                }
                // Without -m the tenant is matched by its name from the registry value "Mandant",
                // which may be empty.
                if (!(keys.Contains("aDbName")))
                {
                    keys.Add("aName");
                    vals.Add(regMand.GetValue("Mandant", "").ToString());
                }

                // A -h switch takes precedence over the registry value "Server".
                if (!keys.Contains("aHostname_IP"))
                {
                    keys.Add("aHostname_IP");
                    vals.Add(regMandSys.GetValue("Server", "").ToString());
                }
                regMandSys.Close();
                regMand.Close();

                bool mand = false;

                if (keys.Count > 0)
                {
                    // Either aDbName or aName was added above and aHostname_IP always was, so the
                    // search always has at least two criteria.
                    mand = zdtMandanten.LocateEx2(keys.ToArray(), vals.ToArray(), true);
                    if (!mand)
                    {
                        // Mandant mit Suchkriterien nicht gefunden: dann ohne Hostname versuchen
                        int l = keys.IndexOf("aHostname_IP");
                        // The retry keeps the database or tenant name and any port, and drops only
                        // the host criterion.
                        if (l > -1)
                        {
                            keys.RemoveAt(l);
                            vals.RemoveAt(l);

                            mand = zdtMandanten.LocateEx2(keys.ToArray(), vals.ToArray(), true);
                        }
                    }
                }

                //// Versionskontrolle ////
                // Without a matching tenant there is no version to check: the tenant start is
                // given up and FENVITO-Avenue.exe starts, as when an update is declined.
                if (mand)
                    UpdateCheck();
                else
                    StarteFenvitoAvenue(null, true);
            }
            catch (Exception ex)
            {
                // Traced only; exit code and started processes stay whatever was reached before
                // the exception.
                Trace.WriteLine(ex.Message);
            }

            // Ends the message loop after the chosen program has been started, so the form never
            // stays open.
            Application.Exit();
        }


        /// <summary>
        /// Imports fenvito.reg from the program folder when any of the five connection values is
        /// missing or empty. The import overwrites every value the file contains.
        /// </summary>
        private void Regschlüssel()
        {
            //
            // prüfen auf Werte in "fenvito.reg"
            //
            bool ok = false;
            // GetValue defaults to "", so a missing value counts as empty in the check below.
            using (RegistryKey regMand = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname))
            {
                if (regMand != null)
                {
                    // All five values must be non-empty; one empty value is enough to trigger the
                    // import.
                    ok = regMand.GetValue("User", "").ToString() != "" &&
                                    regMand.GetValue("Port", "").ToString() != "" &&
                                    regMand.GetValue("Server", "").ToString() != "" &&
                                    regMand.GetValue("Database", "").ToString() != "" &&
                                    regMand.GetValue("Interface", "").ToString() != "";
                }
            }
            if (!ok)
            {
                string regfile = Path.Combine(Application.StartupPath, "fenvito.reg");
                // ImportFile shows its own message when the file is missing or faulty; its false
                // result is not checked here.
                RegUtils.ImportFile(regfile);
            }
        }

        /// <summary>
        /// Only forwards to string.Format, so text with placeholders needs matching arguments or a
        /// FormatException follows.
        /// </summary>
        string Translate(string Text, params object[] Params)
        {
            return string.Format(Text, Params);
        }


        /// <summary>
        /// Versionsnummer z.B. "1.2.13.5" in Zahl zu wandeln
        /// </summary>
        /// <param name="neueVers"></param>
        /// <returns>formatierte Versionsnummer, leer wenn Fehler (Zahl dann 0)</returns>
        static string MandVersValidate(string neueVers, out int iNeueVers)
        {
            string[] s = neueVers.Split('.');
            // Fewer than three parts, including an empty string, fall through to the result "" and
            // 0.
            if (s.Length > 2)
            {
                try
                {
                    int a = Convert.ToInt32(s[0]);
                    int b = Convert.ToInt32(s[1]);
                    int c = Convert.ToInt32(s[2]);

                    iNeueVers = a * 1000000 + b * 10000 + c * 100;

                    // optionale subversion für hotfixes
                    int d = (s.Length > 3) ? Convert.ToInt32(s[3]) : 1;
                    iNeueVers += d;

                    return string.Format("{0}.{1}.{2:D2}.{3}", a , b, c, d);
                }
                catch { }
            }

            iNeueVers = 0;
            return "";
        }

        /// <summary>
        /// Compares the client version with the tenant's current and minimum version and starts the
        /// client, asks the user, or starts the updater; each outcome sets Environment.ExitCode
        /// before returning.
        /// </summary>
        void UpdateCheck()
        {
            int clvers = 0;
            int clmin = 0;

            //
            // Apllikation initialisieren
            //
            string usezp = "1";

            // FENVITO_Updater aktiv?
            using (RegistryKey regUpd = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname + "Updater"))
            {
                // GetValue(...).ToString() yields "1" for both a DWORD and a string value of 1.
                usezp = regUpd.GetValue("Aktiv", "").ToString().Trim();
                // Missing or unknown values are reset to 1, so the version check is on unless "0"
                // is stored.
                if (usezp == "" || (usezp != "0" && usezp != "1"))
                {
                    usezp = "1";
                    regUpd.SetValue("Aktiv", 1);
                }
            }

            // With "0" the client starts without the version check.
            if (usezp != "1")
            {
                StarteFenvitoAvenue("-S" + Process.GetCurrentProcess().Id, false);
                return;
            }


            // sind die Versionen gleich?
            Assembly clientAssembly = Assembly.ReflectionOnlyLoadFrom(System.Windows.Forms.Application.StartupPath + "\\FENVITO_Main.exe");
            Version ver = clientAssembly.GetName().Version;
            string.Format(Mandant.VersionFormatString, ver.Major, ver.Minor, ver.Build);
            clvers = ver.Major * 1000000 + ver.Minor * 10000 + ver.Build * 100 + ver.Revision;	// Spec.Vers. Main
            // Lowest value with the same major, minor and build: 3010502 - 2 + 1 = 3010501, i.e.
            // hotfix 1.
            clmin = clvers - ver.Revision + 1;		// Update aller Hotfixes, Kundenabhängigkeit!
            // Stored in static fields of MainWindow.
            MainWindow.ClientVersion = clvers;
            MainWindow.ClientVersionString = string.Format("{0}.{1}.{2:D2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

            string mvers = zdtMandanten.GetString("aFenvitoVersion"); // --> Mandanten: aFenvitoVersion
            string mvmin = zdtMandanten.GetString("aClientVersion"); // --> Mandanten: aClientVersion

            int iMvers = 0;
            int iMvmin = 0;
            // Empty or unparsable tenant versions become 0 here.
            mvers = MandVersValidate(mvers, out iMvers);
            mvmin = MandVersValidate(mvmin, out iMvmin);
            if (iMvmin > iMvers)
            {
                iMvmin = iMvers;
                mvmin = mvers;
            }

            Trace.WriteLine("#!## " + iMvers + " " + iMvmin + " " + clvers, "START");
            Trace.WriteLine("#!## " + mvers + " " + mvmin + " " + MainWindow.ClientVersion, "START");

            // Updater suchen
            string upd = "FENVITO_Aktualisierung.exe";
            // Prefers FENVITO_Aktualisierung.exe, then FenvitoUpdate.exe, in the Updater subfolder.
            // A null result is only reported after the user agrees to update.
            if (!File.Exists(System.Windows.Forms.Application.StartupPath + "\\Updater\\" + upd))
            {
                upd = "FenvitoUpdate.exe";
                if (!File.Exists(System.Windows.Forms.Application.StartupPath + "\\Updater\\" + upd))
                {
                    upd = null;
                }
            }
            if (upd != null)
            {
                upd = "Updater\\" + upd;
            }

            // Checked in order, so a raised minimum wins over a merely newer version. With client
            // 3010502 and clmin 3010501: minimum 3010601 gives Upgrade; minimum 3010502 with
            // current 3010601 gives Update; both at 3010502 give OK; a minimum of 3010401 gives
            // Downgrade. Tenant versions that were both 0 give Downgrade too.
            Status updateStatus = Status.OK;
            if (iMvmin > clvers)
                updateStatus = Status.Upgrade;
            else if (iMvers > clvers)
                updateStatus = Status.Update;
            else if (iMvmin < clmin)
                updateStatus = Status.Downgrade;

            // StarteFenvitoAvenue reports its own failures in a message box, so exit code 0 is set
            // even if the client did not start.
            if (updateStatus == Status.OK)
            {
                // "-S" plus this process id is passed only to FENVITO_Main.exe.
                string OptArgu = "-S" + Process.GetCurrentProcess().Id;
                // tritt bei gleicher Client- und Mandantenversion ein
                StarteFenvitoAvenue(OptArgu,false);

                Environment.ExitCode = 0;
                return;
            }
            else
            {
                // Signals the splash event before any dialog is shown.
                KillSplash();
                DialogResult res;
                // 1. Programm passt nicht zum Mandanten -> Aktualisierung erforderlich
                if (updateStatus == Status.Upgrade || updateStatus == Status.Downgrade)
                {
                    string aktion = "";
                    // Downgrade means the tenant's minimum lies below this build's hotfix 1.
                    if (updateStatus == Status.Downgrade) // der Mandant benötigt eine ältere Version
                        aktion = Translate("Es wird eine ältere FENVITO Avenue-Version ({0}) benötigt.\r\r", mvers);
                    else // der Mandant benötigt eine neuere Version
                        aktion = Translate("Es ist eine neue FENVITO Avenue-Version ({0}) verfügbar.\r", mvers);

                    string Frage = aktion;

                    Frage += Translate("Um mit dem Mandant '{0}' weiter arbeiten zu können, müssen Sie ihre Version aktualisieren.\r"
                                     + "\rSoll die Anwendung automatisch aktualisiert werden?",
                                      zdtMandanten.GetString("aName"));
                    InfoDialog aufrage = new InfoDialog(Frage, true, updateStatus == Status.Downgrade);
                    
                    // The form is hidden while the dialog runs, with the hidden form still passed
                    // as owner.
                    this.Hide();

                    res = aufrage.ShowDialog(this);

                    // Declining a required update starts FENVITO-Avenue.exe instead of
                    // FENVITO_Main.exe, with exit code 1. Any result other than No or Yes ends
                    // without starting anything.
                    if (res == DialogResult.No) // Abbruch! MandantenStart abbrechen
                    {
                        StarteFenvitoAvenue(null,true);
                        Environment.ExitCode = 1;
                        return;
                    }
                }
                else
                {
                    // 2. neuere Version verfügbar -> Aktualisierung empfohlen
                    string Frage = Translate("Es ist eine neue FENVITO-Version ({0}) verfügbar.\r"
                                           + "Um Probleme zu vermeiden, sollten Sie ihre Version aktualisieren.\r"
                                           + "\rSoll das Programm automatisch aktualisiert werden?", mvers);
                    InfoDialog hinweis = new InfoDialog(Frage, false, false);

                    this.Hide();

                    res = hinweis.ShowDialog(this);

                    // Cancel ends with code 2 and starts nothing. No starts FENVITO-Avenue.exe with
                    // code 0.
                    if (res == DialogResult.Cancel)
                    {
                        Environment.ExitCode = 2;
                        return;
                    }
                    if (res == DialogResult.No)
                    {
                        StarteFenvitoAvenue(null, true);
                        Environment.ExitCode = 0;
                        return;
                    }
                }

                // -- Updatelink benutzen um über einen anderen Fenvito-Update-Ordner / Laufwerk zu aktualisieren
                if (res == DialogResult.Yes)
                {
                    try
                    {
                        // Update !!!

                        // Updaterpfad
                        string upgradeLink = zdtMandanten.GetString("aUpdatePfad").Trim();
                        if (string.IsNullOrEmpty(upgradeLink))
                        {
                            // kein lokaler Pfad in der Registry?
                            using (RegistryKey regUpd = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname + "Updater"))
                            {
                                upgradeLink = regUpd.GetValue("Pfad", "").ToString();
                            }
                        }

                        // Updateransatz
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("\"FENVITO-Avenue {0}\"", mvers);
                        if (!string.IsNullOrEmpty(upgradeLink)) sb.AppendFormat(" \"{0}\"", upgradeLink);

                        string[] mandArgs = Environment.GetCommandLineArgs();
                        sb.Append(" \"");
                        // With only the program path as argument, nothing is added and the quoted
                        // switch part is just "-O -X".
                        if (mandArgs.Length > 1)
                        {
                            int iA = 0;
                            foreach (string _arg in mandArgs)
                            {
                                // The program path at index 0 is skipped because it does not start
                                // with "-"; -O and -X are left out since they are appended once at
                                // the end.
                                if (_arg.StartsWith("-"))
                                {
                                    if (!_arg.StartsWith("-O") && !_arg.StartsWith("-X"))
                                    {
                                        sb.Append(_arg).Append(' ');
                                        iA++;
                                    }
                                }
                            }
                            // Arguments exist, but none was kept, so "-?" is put in front of "-O
                            // -X".
                            if (iA == 0)
                                sb.Append("-? ");
                        }
                        sb.Append("-O -X\"");

                        Trace.WriteLine(sb.ToString(), ">>> Update");

                        // The missing updater is reported only now, after the user agreed; the
                        // exit code is not changed here.
                        if (upd == null)
                            MessageBox.Show(this, Translate("Das Update-Programm konnte nicht gefunden werden."), Translate("Fehler")
                                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                        {
                            // Started by its full path with the Updater folder as working directory.
                            // This process then exits with code 0.
                            ProcessStartInfo psi = new ProcessStartInfo(System.Windows.Forms.Application.StartupPath + "\\" + upd, sb.ToString());
                            // Resolves to the Updater subfolder of the program folder.
                            psi.WorkingDirectory = System.Windows.Forms.Application.StartupPath + '\\' + Path.GetDirectoryName(upd);
                            psi.WindowStyle = ProcessWindowStyle.Normal;

                            Process.Start(psi);
                            Environment.ExitCode = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Translate("Es ist ein Fehler während der Aktualisierung aufgetreten.\r"
                                                + "Bitte wenden Sie sich an ihren Systemadministrator.\r\r({0})", ex.Message)
                                        , Translate("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Exit code 9 marks a failed update start, e.g. from Process.Start or from
                        // the tenant table.
                        Environment.ExitCode = 9;
                    }
                }
            }
        }

        /// <summary>
        /// Splash true starts FENVITO-Avenue.exe and false starts FENVITO_Main.exe. Arguments are "-O
        /// -X", then every passed switch except -O and -X, then OptArg.
        /// </summary>
        private void StarteFenvitoAvenue(string OptArg, bool Splash)
        {
            // The program path at index 0 is left out by the "-" test; a given OptArg such as
            // "-S4312" is appended last.
            string s = Splash ? "FENVITO-Avenue.exe" : "FENVITO_Main.exe";
            StringBuilder OptArgu = new StringBuilder("-O -X");
            foreach (string _arg in Environment.GetCommandLineArgs())
            {
                if (_arg.StartsWith("-") && !_arg.StartsWith("-O") && !_arg.StartsWith("-X"))
                    OptArgu.Append(' ').Append(_arg);
            }
            if (!String.IsNullOrEmpty(OptArg))
                OptArgu.Append(' ').Append(OptArg);

            // Mandant starten
            string clientname = Application.StartupPath + "\\" + s;
            try
            {
                // A missing program is turned into an ApplicationException with the program name
                // as message, so it is reported like a failed start.
                if (File.Exists(clientname))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(clientname, OptArgu.ToString());
                    psi.WorkingDirectory = Application.StartupPath;
                    psi.WindowStyle = ProcessWindowStyle.Normal;

                    Process.Start(psi);
                }
                else
                    throw new ApplicationException(s);
            }
            catch (Exception ex)
            {
                // Stays 0 for errors that are not Win32Exception, such as the missing file above.
                int NativeError = 0;
                if (ex is Win32Exception)
                {
                    NativeError = (ex as Win32Exception).NativeErrorCode;
                }

                string strError = Translate("Es ist ein Fehler beim Programmstart von '{0}' aufgetreten.\r\r"
                                         + "{1}\rFehlercode: {2}", clientname, ex.Message, NativeError);
                // The caller is not told about the failure and continues with its own exit code.
                MessageBox.Show(this, strError, Translate("Fehler"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        /// <summary>
        /// Sets the named event "FenvitoAvenue_Splash_&lt;pid&gt;" for this process id. If no such
        /// event exists, OpenExisting throws and the message is only traced.
        /// </summary>
        internal static void KillSplash()
        {
            try
            {
                // Example: process id 4312 gives the name "FenvitoAvenue_Splash_4312".
                string SplashEventName = "FenvitoAvenue_Splash_" + Process.GetCurrentProcess().Id;
                Trace.WriteLine(SplashEventName, "ZpAv_Splash");
                // Modify rights are enough to call Set on the opened event.
                EventWaitHandle hSplashEvent = EventWaitHandle.OpenExisting(SplashEventName, EventWaitHandleRights.Modify);
                if (hSplashEvent != null)
                {
                    hSplashEvent.Set();
                    hSplashEvent.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "ZpAv_Splash");
            }
        }

        #region UI Events

        /// <summary>
        /// Closes the tenant connection if Start or the exit handler has not already done so.
        /// </summary>
        private void FENVITO_ClientUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mandConn != null && mandConn.State == ConnectionState.Open)
            {
                mandConn.Close();
            }
        }

        /// <summary>
        /// Start runs on first display and ends with Application.Exit, so this handler runs once.
        /// </summary>
        private void FENVITO_ClientUpdate_Shown(object sender, EventArgs e)
        {
            Start();
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Forms resources cleanup
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only when disposing from code and when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows-Designer-Code

        /// <summary>
        /// Designer generated method: do not modify
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FENVITO_ClientUpdate));
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(68, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(153, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Überprüfung  läuft ...";
            // 
            // FENVITO_ClientUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(289, 108);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FENVITO_ClientUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FENVITO Avenue Versionsprüfung";
            this.Shown += new EventHandler(this.FENVITO_ClientUpdate_Shown);
            this.FormClosing += FENVITO_ClientUpdate_FormClosing;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private IContainer components;

        #endregion

        /// <summary>
        /// Outcome of UpdateCheck's version comparison; UpdateCheck only compares these values for
        /// equality.
        /// </summary>
        private enum Status
        {
            Downgrade = -1,
            OK = 0,
            Update = 1,
            Upgrade = 2
        }

        /// <summary>
        /// Minimal reader and writer for the .reg text format: HKEY_CURRENT_USER sections, quoted
        /// string values and dword values.
        /// </summary>
        public class RegUtils
        {
            public enum RegistryRootKeys
            {
                HKEY_CLASSES_ROOT,
                HKEY_CURRENT_CONFIG,
                HKEY_CURRENT_USER,
                HKEY_DYN_DATA,
                HKEY_LOCAL_MACHINE,
                HKEY_PERFORMANCE_DATA,
                HKEY_USERS
            };

            /// <summary>
            /// Maps the enum to the matching root key; a value outside the enum leaves null.
            /// </summary>
            static RegistryKey GetRegistryRootKey(RegistryRootKeys rootKey)
            {
                RegistryKey regRootKey = null;
                switch (rootKey)
                {
                    case RegistryRootKeys.HKEY_CLASSES_ROOT:
                        regRootKey = Microsoft.Win32.Registry.ClassesRoot;
                        break;

                    case RegistryRootKeys.HKEY_CURRENT_CONFIG:
                        regRootKey = Microsoft.Win32.Registry.CurrentConfig;
                        break;

                    case RegistryRootKeys.HKEY_CURRENT_USER:
                        regRootKey = Microsoft.Win32.Registry.CurrentUser;
                        break;

                    case RegistryRootKeys.HKEY_DYN_DATA:
                        regRootKey = Microsoft.Win32.Registry.DynData;
                        break;

                    case RegistryRootKeys.HKEY_LOCAL_MACHINE:
                        regRootKey = Microsoft.Win32.Registry.LocalMachine;
                        break;

                    case RegistryRootKeys.HKEY_PERFORMANCE_DATA:
                        regRootKey = Microsoft.Win32.Registry.PerformanceData;
                        break;

                    case RegistryRootKeys.HKEY_USERS:
                        regRootKey = Microsoft.Win32.Registry.Users;
                        break;
                }
                return regRootKey;
            }

            /// <summary>
            /// Opens the key read-only; a missing key or missing value both yield defaultValue.
            /// </summary>
            public static object ReadValue(RegistryRootKeys rootKey, string keyPath, string valueName, object defaultValue)
            {
                RegistryKey regRootKey = GetRegistryRootKey(rootKey);
                RegistryKey regKey = regRootKey.OpenSubKey(keyPath);
                object value = defaultValue;
                if (regKey != null)
                {
                    value = regKey.GetValue(valueName, defaultValue);
                    regKey.Close();
                }
                return value;
            }

            /// <summary>
            /// Writes the current connection settings as fenvito.reg. Password and StationKey are
            /// always written empty, and Option as eight hex digits. Returns false with a message
            /// when a value is missing or the file cannot be written.
            /// </summary>
            public static bool ExportFenvitoFile(string Filename)
            {
                System.IO.StreamWriter swr = null;
                RegistryKey reg = null;
                try
                {
                    // Clears a read-only attribute so the file can be overwritten; failures here
                    // are ignored and surface when writing.
                    if (File.Exists(Filename))
                    {
                        File.SetAttributes(Filename, System.IO.FileAttributes.Normal);
                    }
                }
                catch { }

                try
                {
                    // Writes in the system ANSI code page, the same encoding ImportFile reads
                    // with.
                    swr = new StreamWriter(Filename, false, System.Text.Encoding.Default);
                    swr.WriteLine("Windows Registry Editor Version 5.00");
                    swr.WriteLine();
                    reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname);
                    // TrimEnd drops the trailing backslash of the base key so the section header
                    // ends in "FENVITO]".
                    swr.WriteLine(@"[HKEY_CURRENT_USER\" + zp_keyname.TrimEnd('\\') + "]");
                    swr.Write("\"User\"=");
                    swr.WriteLine("\"" + reg.GetValue("User").ToString() + "\"");
                    swr.WriteLine(@"""Password""=""""");
                    swr.Write("\"Port\"=");
                    swr.WriteLine("\"" + reg.GetValue("Port").ToString() + "\"");
                    swr.Write("\"Database\"=");
                    swr.WriteLine("\"" + reg.GetValue("Database").ToString() + "\"");
                    swr.Write("\"Interface\"=");
                    swr.WriteLine("\"" + reg.GetValue("Interface").ToString() + "\"");
                    swr.Write("\"Server\"=");
                    swr.WriteLine("\"" + reg.GetValue("Server").ToString() + "\"");
                    swr.WriteLine(@"""StationKey""=""""");
                    swr.WriteLine();
                    reg.Close();
                    swr.WriteLine(@"[HKEY_CURRENT_USER\" + zp_keyname + "Mandant]");
                    swr.WriteLine(@"""Mandant""=""""");
                    swr.WriteLine();
                    reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zp_keyname + "MySQL_Direct");
                    swr.WriteLine(@"[HKEY_CURRENT_USER\" + zp_keyname + "MySQL_Direct]");
                    swr.Write(@"""Option""=dword:");
                    // A missing Option counts as 0; e.g. 3 is written as "00000003".
                    swr.WriteLine(Convert.ToUInt32(reg.GetValue("Option", 0)).ToString("X8"));
                    swr.WriteLine(@"""Compress""=""""");
                    // Hex 3c is 60.
                    swr.WriteLine(@"""Connection Timeout""=dword:0000003c");
                    swr.WriteLine(@"""CR_Driver""=""MySQL ODBC 3.51 Driver""");
                    swr.WriteLine();
                    swr.WriteLine(@"[HKEY_CURRENT_USER\" + zp_keyname + "Updater]");
                    swr.WriteLine(@"""Aktiv""=dword:00000001");
                    // The file is only flushed when the finally block closes the writer.
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fehler beim Schreiben der Datei 'fenvito.reg'\r" + ex.Message);
                    return false;
                }
                finally
                {
                    if (reg != null)
                        reg.Close();
                    if (swr != null)
                        swr.Close();
                }
            }

            /// <summary>
            /// Writes every string and dword value of HKEY_CURRENT_USER sections to the registry,
            /// creating keys as needed; returns false with a message on a missing or faulty file.
            /// </summary>
            public static bool ImportFile(string Filename)
            {
                RegistryKey reg = null;
                System.IO.StreamReader sr = null;
                if (!File.Exists(Filename))
                {
                    MessageBox.Show("Die Datei '" + Filename + "' wurde nicht gefunden!");
                    return false;
                }

                try
                {
                    sr = new StreamReader(Filename, System.Text.Encoding.Default);
                    while (!sr.EndOfStream)
                    {
                        string zeile = sr.ReadLine().Trim();

                        // "[HKEY_CURRENT_USER\" is 19 characters, so
                        // "[HKEY_CURRENT_USER\Software\Valnefen\FENVITO]" becomes
                        // "Software\Valnefen\FENVITO".
                        if (zeile.StartsWith(@"[HKEY_CURRENT_USER"))
                        {
                            zeile = zeile.Substring(19).Replace("]", "");
                            if (reg != null)
                                reg.Close();
                            reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(zeile);
                        }
                        else if (zeile.StartsWith(@"[HKEY_"))
                        {
                            if (reg != null)
                            {
                                reg.Close();
                                reg = null;
                            }
                        }
                        else if (reg != null && zeile.StartsWith("\""))
                        {
                            // Only lines with exactly one '=' are used; a value containing '=' is
                            // skipped.
                            string[] split = zeile.Split('=');
                            if (split.Length == 2)
                            {
                                split[0] = split[0].Replace("\"", "");

                                // The name comparison ignores case.
                                if (String.Compare(split[0], "StationKey", true) == 0)
                                {
                                    // StationKey ist eine Sicherheitseinstellung, sie sollte
                                    // nicht durch die Registrydatei verändert werden können
                                    split[1] = "\"\"";
                                }

                                // Example: "dword:0000003c" stores 60; a hex part that does not
                                // parse throws and aborts the import with a message.
                                if (split[1].StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                                {
                                    reg.SetValue(split[0], Convert.ToUInt32(split[1].Substring(6), 16));
                                }
                                else if (split[1].StartsWith("\""))
                                {
                                    // Other value kinds, such as hex: data, are neither string nor
                                    // dword and are ignored.
                                    reg.SetValue(split[0], split[1].Replace("\"", ""));
                                }
                            }
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fehler in der Datei 'fenvito.reg'.\r\r" + ex.Message);
                    return false;
                }
                finally
                {
                    // Closes the last opened key and the reader on every path.
                    if (reg != null)
                        reg.Close();
                    if (sr != null)
                        sr.Close();
                }
            }
        }
    }
}
