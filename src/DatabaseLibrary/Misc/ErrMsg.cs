/*
 * Holds the German message texts the database library puts into its exceptions; several end in a
 * space or colon, so callers append details such as the server's error text.
 */
namespace DatabaseLibrary.Misc
{
    public static class ErrMsg
    {
        public const string OP_NOT_SUPPORTED = "Diese Operation wird nicht unterstützt.";
        public const string NOT_CONNECTED = "Keine Verbindung zur Datenbank. ";
        public const string WRONG_QUERY = "Fehlerhafte SQL-Anweisung: ";
        public const string ERROR = "Datenbankfehler: ";
        public const string NONQUERY_ERROR = "Die SQL-Anweisung lieferte unerwartet Daten. ";
    }
}
