/*
 * Declares the C API entry points that the connection, command and reader classes call with raw
 * pointers, plus a marshaler that sends statement text as latin1 bytes. The handle from mysql_init
 * goes to every connection-level function. A result pointer goes to the field and row functions
 * until mysql_free_result releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DatabaseLibrary.MySQL
{
    /// <summary>
    /// The functions of the MySQL C API that the library calls. "libmysql" is mapped to the MariaDB client
    /// library by DatabaseLibrary.dll.config. Statements go out in the connection's character set latin1, one
    /// byte a character, so that a string's Length is the byte count mysql_real_query is given.
    /// </summary>
    internal static unsafe class CPrototypes
    {
        private const string LIB = "libmysql";

        // enum mysql_option
        internal const int MYSQL_SET_CHARSET_NAME = 7;
        /// <summary>
        /// MySQL_Connection.Open passes a pointer to a one-byte 1 for this option.
        /// </summary>
        internal const int MYSQL_OPT_RECONNECT = 20;

        // The server's latin1 is Windows code page 1252.
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(1252);

        [DllImport(LIB)] internal static extern void* mysql_init(void* mysql);
        [DllImport(LIB)] internal static extern int mysql_options(void* mysql, int option, void* arg);
        [DllImport(LIB)] internal static extern void* mysql_real_connect(void* mysql, string host, string user, string passwd, string db, uint port, string unix_socket, ulong clientflag);
        [DllImport(LIB)] internal static extern void mysql_close(void* mysql);
        [DllImport(LIB)] internal static extern int mysql_ping(void* mysql);
        [DllImport(LIB)] internal static extern uint mysql_thread_id(void* mysql);
        [DllImport(LIB)] internal static extern int mysql_errno(void* mysql);
        [DllImport(LIB)] internal static extern IntPtr mysql_error(void* mysql);
        /// <summary>
        /// The marshaler allocates the native copy before the call and frees it after; the
        /// terminating zero it appends is not counted in length.
        /// </summary>
        [DllImport(LIB)] internal static extern int mysql_real_query(void* mysql, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Latin1Marshaler))] string query, uint length);
        /// <summary>
        /// The caller sizes to at twice the input plus one and uses the returned count to cut the
        /// escaped text out of it.
        /// </summary>
        [DllImport(LIB)] internal static extern ulong mysql_real_escape_string(void* mysql, byte[] to, byte[] from, ulong length);
        [DllImport(LIB)] internal static extern void* mysql_store_result(void* mysql);
        [DllImport(LIB)] internal static extern void mysql_free_result(void* result);
        [DllImport(LIB)] internal static extern uint mysql_field_count(void* mysql);
        [DllImport(LIB)] internal static extern uint mysql_affected_rows(void* mysql);
        [DllImport(LIB)] internal static extern uint mysql_warning_count(void* mysql);
        [DllImport(LIB)] internal static extern uint mysql_num_fields(void* result);
        /// <summary>
        /// Returns a pointer to a MYSQL_FIELD struct, which MySQL_DataReader reads at fixed byte
        /// offsets instead of through a declared struct.
        /// </summary>
        [DllImport(LIB)] internal static extern byte* mysql_fetch_field_direct(void* result, uint fieldnr);
        /// <summary>
        /// MySQL_DataReader treats a null element as SQL NULL and takes each value's length from
        /// mysql_fetch_lengths, not from a terminator.
        /// </summary>
        [DllImport(LIB)] internal static extern byte** mysql_fetch_row(void* result);
        [DllImport(LIB)] internal static extern ulong* mysql_fetch_lengths(void* result);

        /// <summary>
        /// Passes a string as a latin1 C string.
        /// </summary>
        private class Latin1Marshaler : ICustomMarshaler
        {
            /// <summary>
            /// It keeps no state, so one shared instance serves every call.
            /// </summary>
            private static readonly Latin1Marshaler instance = new Latin1Marshaler();

            /// <summary>
            /// The interop runtime calls this to get the marshaler; the cookie is ignored.
            /// </summary>
            public static ICustomMarshaler GetInstance(string cookie)
            {
                return instance;
            }

            public IntPtr MarshalManagedToNative(object managed)
            {
                byte[] bytes = Latin1.GetBytes((string)managed);
                // One extra byte for the terminating zero written below; e.g. "Ab" needs 3 bytes.
                IntPtr native = Marshal.AllocHGlobal(bytes.Length + 1);
                Marshal.Copy(bytes, 0, native, bytes.Length);
                Marshal.WriteByte(native, bytes.Length, 0);
                return native;
            }

            /// <summary>
            /// Runs after the native call returns and releases the buffer from
            /// MarshalManagedToNative.
            /// </summary>
            public void CleanUpNativeData(IntPtr native)
            {
                Marshal.FreeHGlobal(native);
            }

            /// <summary>
            /// The query is only an input, so converting back is never needed.
            /// </summary>
            public object MarshalNativeToManaged(IntPtr native)
            {
                throw new NotSupportedException();
            }

            public void CleanUpManagedData(object managed)
            {
            }

            /// <summary>
            /// -1 tells the runtime there is no fixed native size.
            /// </summary>
            public int GetNativeDataSize()
            {
                return -1;
            }
        }
    }
}
