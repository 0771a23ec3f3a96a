namespace DatabaseLibrary
{
    /// <summary>
    /// A value for a statement, named as @Name there.
    /// </summary>
    public class Parameter
    {
        public Parameter(string Name, object Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
