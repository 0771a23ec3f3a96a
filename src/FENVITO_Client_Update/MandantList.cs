using System;
using System.Windows.Forms;
using Microsoft.Win32;
using DatabaseLibrary;

namespace Mandanten
{
    /// <summary>
    /// The tenant list (table Mandanten, see Mandanten.sql) of the database that the registry names.
    /// </summary>
    public class MandantList
    {
        /// <summary>
        /// Opens a connection to the registry's Server, Port and Database with the given login, hands it back
        /// through Conn and returns the tenants named Name, or all of them where Name is empty. A connection
        /// failure is shown in a MessageBox where ShowError is set (the result is then null), else thrown.
        /// </summary>
        public static FenvitoDataTable Generate(string Login, string Password, bool ShowError, string Name, ref DB_Connection Conn)
        {
            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\Valnefen\FENVITO\"))
            {
                try
                {
                    Conn = DB_Connection.Connect(reg.GetValue("Server", "").ToString(), Convert.ToUInt32(reg.GetValue("Port", 3306)),
                                                 reg.GetValue("Database", "").ToString(), Login, Password);
                }
                catch (Exception ex)
                {
                    if (!ShowError)
                        throw;
                    MessageBox.Show(ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }
            return Conn.Select("SELECT aName, aDbName, aHostname_IP, Port, aFenvitoVersion, aClientVersion, aUpdatePfad"
                             + " FROM Mandanten WHERE @Name = '' OR aName = @Name", new Parameter("Name", Name));
        }
    }
}
