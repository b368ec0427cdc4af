namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A stored-procedure parameter; ExecuteProcedure writes Out, InOut and Return values back
    /// into Value.
    /// </summary>
    public class DBParameter
    {
        private readonly string _name;
        private readonly DBParameterType _parameterType;

        public DBParameter(string name, object value, DBParameterType type)
        {
            _name = name;
            Value = value;
            _parameterType = type;
        }

        /// <summary>The parameter name as the database spells it, e.g. "@Id".</summary>
        public string Name
        {
            get { return _name; }
        }

        public object Value { get; set; }

        /// <summary>The size of a variable-length parameter (e.g. a string output); 0 lets the provider choose.</summary>
        public int Size { get; set; }

        public DBParameterType ParameterType
        {
            get { return _parameterType; }
        }
    }
}
