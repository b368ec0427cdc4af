namespace TrackIt.Utility.Filter
{
    /// <summary>The property equals Value.</summary>
    public class EqualParameter : FilterParameter
    {
        private readonly object _value;

        public EqualParameter(string propertyName, object value)
            : base(ParameterType.Equal, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property is greater than Value.</summary>
    public class GreaterThanParameter : FilterParameter
    {
        private readonly object _value;

        public GreaterThanParameter(string propertyName, object value)
            : base(ParameterType.GreaterThan, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property is greater than or equal to Value.</summary>
    public class GreaterThanEqualParameter : FilterParameter
    {
        private readonly object _value;

        public GreaterThanEqualParameter(string propertyName, object value)
            : base(ParameterType.GreaterThanEqual, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property is less than Value.</summary>
    public class LessThanParameter : FilterParameter
    {
        private readonly object _value;

        public LessThanParameter(string propertyName, object value)
            : base(ParameterType.LessThan, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property is less than or equal to Value.</summary>
    public class LessThanEqualParameter : FilterParameter
    {
        private readonly object _value;

        public LessThanEqualParameter(string propertyName, object value)
            : base(ParameterType.LessThanEqual, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property matches the LIKE pattern Value.</summary>
    public class LikeParameter : FilterParameter
    {
        private readonly object _value;

        public LikeParameter(string propertyName, object value)
            : base(ParameterType.Like, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>The property matches the LIKE pattern, ignoring case Value.</summary>
    public class InsensitiveLikeParameter : FilterParameter
    {
        private readonly object _value;

        public InsensitiveLikeParameter(string propertyName, object value)
            : base(ParameterType.InsensitiveLike, propertyName)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
