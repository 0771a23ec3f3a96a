namespace DatabaseLibrary.Misc
{
    public static class Sprachtools2
    {
        /// <summary>
        /// Only formats, like FENVITO_ClientUpdate.Translate.
        /// </summary>
        public static string Translate(string Text, object[] Params)
        {
            return string.Format(Text, Params);
        }
    }
}
