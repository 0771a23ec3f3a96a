/*
 * Turns a native result set into IDataReader rows. The constructor reads each column's name and
 * picks a .NET type from the field type and character set; Read fetches the next row and converts
 * every value at once into an object array. Values are valid only from a successful Read until the
 * next one; before the first Read and after the last row the array is null. The reader owns the
 * result pointer and frees it in Close, after which Read returns false. Typed getters that would
 * convert further throw.
 */
using System;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using DatabaseLibrary.Misc;

namespace DatabaseLibrary.MySQL
{
    /// <summary>
    /// Reads a stored result row by row and frees it when closed. Values come typed by the column's
    /// field type; binary columns as byte[].
    /// </summary>
    internal unsafe class MySQL_DataReader : IDataReader
    {
        /// <summary>
        /// The character set number a field reports for binary data; text-group codes with it are
        /// read as bytes.
        /// </summary>
        private const uint BINARY_CHARSET = 63;

        private void* result;
        private readonly string[] names;
        private readonly Type[] types;
        /// <summary>
        /// null until Read finds a row, and again after Read returns false.
        /// </summary>
        private object[] values = null;

        public MySQL_DataReader(void* Result, MySQL_Connection Connection, MySQL_Command Command)
        {
            result = Result;
            uint count = CPrototypes.mysql_num_fields(result);
            names = new string[count];
            types = new Type[count];
            for (uint i = 0; i < count; i++)
            {
                // MYSQL_FIELD: name is its first member, charsetnr and type stand at 108 and 112.
                byte* field = CPrototypes.mysql_fetch_field_direct(result, i);
                // PtrToStringAnsi copies the name, so it stays valid after the result is freed.
                names[i] = Marshal.PtrToStringAnsi(*(IntPtr*)field);
                types[i] = FieldType(*(int*)(field + 112), *(uint*)(field + 108));
            }
        }

        /// <summary>
        /// Maps the field type code to the CLR type that Value converts to; unlisted codes fall
        /// back to string. Only the last group looks at the charset: e.g. code 252 with charset 63
        /// gives byte[], with any other charset string.
        /// </summary>
        private static Type FieldType(int fieldType, uint charset)
        {
            switch (fieldType)
            {
                case 1: case 2: case 3: case 8: case 9: case 13:
                    return typeof(long);
                case 0: case 246:
                    return typeof(decimal);
                case 4: case 5:
                    return typeof(double);
                case 7: case 10: case 12: case 14:
                    return typeof(DateTime);
                case 11:
                    return typeof(TimeSpan);
                case 16: case 255:
                    return typeof(byte[]);
                case 249: case 250: case 251: case 252: case 253: case 254:
                    return charset == BINARY_CHARSET ? typeof(byte[]) : typeof(string);
                default:
                    return typeof(string);
            }
        }

        public bool Read()
        {
            // Cleared first, so a failed Read leaves no stale row.
            values = null;
            // A closed reader yields no rows.
            if (result == null)
            {
                return false;
            }
            byte** row = CPrototypes.mysql_fetch_row(result);
            if (row == null)
            {
                return false;
            }
            // Lengths are needed because binary values may contain zero bytes.
            ulong* lengths = CPrototypes.mysql_fetch_lengths(result);
            values = new object[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // A null column pointer is SQL NULL; an empty string has a non-null pointer with
                // length 0.
                values[i] = row[i] == null ? DBNull.Value : Value(types[i], row[i], (int)lengths[i]);
            }
            return true;
        }

        private static object Value(Type type, byte* data, int length)
        {
            if (type == typeof(byte[]))
            {
                byte[] bytes = new byte[length];
                Marshal.Copy((IntPtr)data, bytes, 0, length);
                return bytes;
            }
            // Everything but bytes arrives as text and is parsed in the invariant culture, e.g.
            // "12.50" gives 12.50m for a decimal column.
            string text = CPrototypes.Latin1.GetString(data, length);
            // Convert.ChangeType cannot produce a TimeSpan, so it is parsed directly, e.g.
            // "01:30:00" gives 1 h 30 min.
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            // Text that does not fit the chosen type throws here, from inside Read.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            // Freeing only once lets Close and Dispose both run.
            if (result != null)
            {
                CPrototypes.mysql_free_result(result);
                result = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public bool IsClosed { get { return result == null; } }
        public int FieldCount { get { return names.Length; } }
        public int Depth { get { return 0; } }
        public int RecordsAffected { get { return -1; } }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        /// <summary>
        /// Only a single result set is read.
        /// </summary>
        public bool NextResult()
        {
            return false;
        }

        public string GetName(int i)
        {
            return names[i];
        }

        public Type GetFieldType(int i)
        {
            return types[i];
        }

        /// <summary>
        /// Case-insensitive linear search; the first of duplicate names wins, and an unknown name
        /// throws.
        /// </summary>
        public int GetOrdinal(string name)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Compare(names[i], name, true) == 0)
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public object GetValue(int i)
        {
            // Fails with a NullReferenceException before the first successful Read.
            return values[i];
        }

        public int GetValues(object[] Values)
        {
            // Copies as many values as both arrays hold, e.g. 3 columns into a 5-slot array
            // returns 3.
            int n = Math.Min(Values.Length, values.Length);
            Array.Copy(values, Values, n);
            return n;
        }

        public bool IsDBNull(int i)
        {
            // Works because Read stores DBNull.Value for every NULL.
            return values[i] == DBNull.Value;
        }

        public string GetString(int i)
        {
            // A cast, not a conversion: a column read as long or byte[], or a DBNull, throws
            // InvalidCastException.
            return (string)values[i];
        }

        /// <summary>
        /// Callers use GetValue and cast to the type GetFieldType reports.
        /// </summary>
        public DataTable GetSchemaTable() { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public bool GetBoolean(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public byte GetByte(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public char GetChar(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public IDataReader GetData(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public string GetDataTypeName(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public DateTime GetDateTime(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public decimal GetDecimal(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public double GetDouble(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public float GetFloat(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public Guid GetGuid(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public short GetInt16(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public int GetInt32(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
        public long GetInt64(int i) { throw new Exception(ErrMsg.OP_NOT_SUPPORTED); }
    }
}
