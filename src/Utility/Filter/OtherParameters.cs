using System.Collections;

namespace TrackIt.Utility.Filter
{
    /// <summary>Every property named in Values equals its value.</summary>
    public class AllEqualParameter : FilterParameter
    {
        private readonly IDictionary _values;

        public AllEqualParameter(IDictionary values)
            : base(ParameterType.AllEqual, (string)null)
        {
            _values = values;
        }

        /// <summary>Property name to value.</summary>
        public IDictionary Values
        {
            get { return _values; }
        }
    }

    /// <summary>The property lies between LowValue and HighValue (inclusive).</summary>
    public class BetweenParameter : FilterParameter
    {
        private readonly object _lowValue;
        private readonly object _highValue;

        public BetweenParameter(string propertyName, object lowValue, object highValue)
            : base(ParameterType.Between, propertyName)
        {
            _lowValue = lowValue;
            _highValue = highValue;
        }

        public object LowValue
        {
            get { return _lowValue; }
        }

        public object HighValue
        {
            get { return _highValue; }
        }
    }

    /// <summary>The property equals one of Values.</summary>
    public class InParameter : FilterParameter
    {
        private readonly ICollection _values;

        public InParameter(string propertyName, ICollection values)
            : base(ParameterType.In, propertyName)
        {
            _values = values;
        }

        public ICollection Values
        {
            get { return _values; }
        }
    }

    /// <summary>A raw SQL fragment added to the WHERE clause as given.</summary>
    public class SqlParameter : FilterParameter
    {
        private readonly string _sql;

        public SqlParameter(string sql)
            : base(ParameterType.Sql, (string)null)
        {
            _sql = sql;
        }

        public string Sql
        {
            get { return _sql; }
        }
    }
}
