/*
 * Version format string: major.minor and a two-digit build.
 */
namespace FENVITO_Client_Update
{
    public class Mandant
    {
        public static string VersionFormatString = "{0}.{1}.{2:D2}";
    }
}
