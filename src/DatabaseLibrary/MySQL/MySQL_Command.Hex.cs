using System.Text;

namespace DatabaseLibrary.MySQL
{
    internal partial class MySQL_Command
    {
        /// <summary>
        /// The bytes as two hex digits each, e.g. { 0x0A, 0xFF } gives "0AFF".
        /// </summary>
        private static string _Hex_String(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder(buffer.Length * 2);
            foreach (byte b in buffer)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
