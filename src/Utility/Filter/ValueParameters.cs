namespace TrackIt.Utility.Filter
{
    /// <summary>A filter comparing the property with a value.</summary>
    public abstract class ValueParameter : FilterParameter
    {
        private readonly object _value;

        protected ValueParameter(ParameterType type, string propertyName, object value)
            : base(type, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property equals Value.</summary>
    public class EqualParameter : ValueParameter
    {
        public EqualParameter(string propertyName, object value)
            : base(ParameterType.Equal, propertyName, value)
        {
        }
    }

    /// <summary>The property is greater than Value.</summary>
    public class GreaterThanParameter : ValueParameter
    {
        public GreaterThanParameter(string propertyName, object value)
            : base(ParameterType.GreaterThan, propertyName, value)
        {
        }
    }

    /// <summary>The property is greater than or equal to Value.</summary>
    public class GreaterThanEqualParameter : ValueParameter
    {
        public GreaterThanEqualParameter(string propertyName, object value)
            : base(ParameterType.GreaterThanEqual, propertyName, value)
        {
        }
    }

    /// <summary>The property is less than Value.</summary>
    public class LessThanParameter : ValueParameter
    {
        public LessThanParameter(string propertyName, object value)
            : base(ParameterType.LessThan, propertyName, value)
        {
        }
    }

    /// <summary>The property is less than or equal to Value.</summary>
    public class LessThanEqualParameter : ValueParameter
    {
        public LessThanEqualParameter(string propertyName, object value)
            : base(ParameterType.LessThanEqual, propertyName, value)
        {
        }
    }

    /// <summary>The property matches the LIKE pattern Value.</summary>
    public class LikeParameter : ValueParameter
    {
        public LikeParameter(string propertyName, object value)
            : base(ParameterType.Like, propertyName, value)
        {
        }
    }

    /// <summary>The property matches the LIKE pattern, ignoring case Value.</summary>
    public class InsensitiveLikeParameter : ValueParameter
    {
        public InsensitiveLikeParameter(string propertyName, object value)
            : base(ParameterType.InsensitiveLike, propertyName, value)
        {
        }
    }
}
