using System;
using System.Data;
using System.Globalization;

namespace DatabaseLibrary
{
    /// <summary>
    /// A DataTable with a current row, which LocateEx2 moves; there is none until a row is found.
    /// </summary>
    public class FenvitoDataTable : DataTable
    {
        private int currentRow = -1;

        /// <summary>
        /// Moves to the first row where every column's value, as text, equals the value at the same index.
        /// Without a match the current row stays as it is.
        /// </summary>
        public bool LocateEx2(string[] Columns, string[] Values, bool IgnoreCase)
        {
            for (int r = 0; r < Rows.Count; r++)
            {
                bool match = true;
                for (int c = 0; c < Columns.Length && match; c++)
                {
                    match = string.Compare(Convert.ToString(Rows[r][Columns[c]], CultureInfo.InvariantCulture), Values[c], IgnoreCase) == 0;
                }
                if (match)
                {
                    currentRow = r;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The current row's value as text; "" for null or when there is no current row.
        /// </summary>
        public string GetString(string Column)
        {
            if (currentRow < 0 || currentRow >= Rows.Count)
            {
                return "";
            }
            return Convert.ToString(Rows[currentRow][Column], CultureInfo.InvariantCulture);
        }
    }
}
