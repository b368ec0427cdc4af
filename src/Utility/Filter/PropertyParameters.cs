namespace TrackIt.Utility.Filter
{
    /// <summary>A filter comparing the property with another property of the same object.</summary>
    public abstract class PropertyComparisonParameter : FilterParameter
    {
        private readonly string _otherPropertyName;

        protected PropertyComparisonParameter(ParameterType type, string propertyName, string otherPropertyName)
            : base(type, propertyName)
        {
            _otherPropertyName = otherPropertyName;
        }

        public string OtherPropertyName
        {
            get { return _otherPropertyName; }
        }
    }

    /// <summary>The property equals another property of the same object.</summary>
    public class EqualPropertyParameter : PropertyComparisonParameter
    {
        public EqualPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.EqualProperty, propertyName, otherPropertyName)
        {
        }
    }

    /// <summary>The property is less than another property of the same object.</summary>
    public class LessThanPropertyParameter : PropertyComparisonParameter
    {
        public LessThanPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.LessThanProperty, propertyName, otherPropertyName)
        {
        }
    }

    /// <summary>The property is less than or equal to another property of the same object.</summary>
    public class LessThanEqualPropertyParameter : PropertyComparisonParameter
    {
        public LessThanEqualPropertyParameter(string propertyName, string otherPropertyName)
            : base(ParameterType.LessThanEqualProperty, propertyName, otherPropertyName)
        {
        }
    }
}
