/*
 * Static holder for the client version that UpdateCheck sets.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace FENVITO_Client_Update
{
public class MainWindow
{
    public static int ClientVersion;
    public static string ClientVersionString;
}
}
