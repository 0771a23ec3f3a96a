namespace DatabaseLibrary.MySQL
{
    /// <summary>
    /// Error codes of the MySQL C client library (errmsg.h).
    /// </summary>
    internal enum MySQL_Error
    {
        CANT_SEND_QUERY_TO_SERVER = 2002,               // CR_CONNECTION_ERROR
        CANT_CONNECT_TO_SERVER = 2003,                  // CR_CONN_HOST_ERROR
        LOST_CONNECTION_TO_SERVER = 2006,               // CR_SERVER_GONE_ERROR
        LOST_CONNECTION_TO_SERVER_DURING_QUERY = 2013   // CR_SERVER_LOST
    }
}
