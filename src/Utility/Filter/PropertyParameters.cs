namespace TrackIt.Utility.Filter
{
    /// <summary>The property equals another property of the same object.</summary>
    public class EqualPropertyParameter : FilterParameter
    {
        private readonly string _otherPropertyName;

        public EqualPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.EqualProperty, propertyName)
        {
            _otherPropertyName = otherPropertyName;
        }

        public string OtherPropertyName
        {
            get { return _otherPropertyName; }
        }
    }

    /// <summary>The property is less than another property of the same object.</summary>
    public class LessThanPropertyParameter : FilterParameter
    {
        private readonly string _otherPropertyName;

        public LessThanPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.LessThanProperty, propertyName)
        {
            _otherPropertyName = otherPropertyName;
        }

        public string OtherPropertyName
        {
            get { return _otherPropertyName; }
        }
    }

    /// <summary>The property is less than or equal to another property of the same object.</summary>
    public class LessThanEqualPropertyParameter : FilterParameter
    {
        private readonly string _otherPropertyName;

        public LessThanEqualPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.LessThanEqualProperty, propertyName)
        {
            _otherPropertyName = otherPropertyName;
        }

        public string OtherPropertyName
        {
            get { return _otherPropertyName; }
        }
    }
}
