/*
 * Composite filters: And and Or each hold two child filters, and Not wraps one. Each passes a null
 * property name to the FilterParameter constructor, so for these kinds PropertyName is null and
 * Parameters is an empty ArrayList; the children are read only through Parameter1, Parameter2 or
 * Parameter.
 */
namespace TrackIt.Utility.Filter
{
    /// <summary>A filter joining two filters.</summary>
    public abstract class BinaryParameter : FilterParameter
    {
        private readonly FilterParameter _parameter1;
        private readonly FilterParameter _parameter2;

        /// <summary>
        /// The (string)null cast selects the property-name constructor of FilterParameter; a bare
        /// null would be ambiguous between its string and IList overloads.
        /// </summary>
        protected BinaryParameter(ParameterType type, FilterParameter parameter1, FilterParameter parameter2)
            : base(type, (string)null)
        {
            _parameter1 = parameter1;
            _parameter2 = parameter2;
        }

        public FilterParameter Parameter1
        {
            get { return _parameter1; }
        }

        public FilterParameter Parameter2
        {
            get { return _parameter2; }
        }
    }

    /// <summary>Both filters hold.</summary>
    public class AndParameter : BinaryParameter
    {
        public AndParameter(FilterParameter parameter1, FilterParameter parameter2)
            : base(ParameterType.And, parameter1, parameter2)
        {
        }
    }

    /// <summary>Either filter holds.</summary>
    public class OrParameter : BinaryParameter
    {
        public OrParameter(FilterParameter parameter1, FilterParameter parameter2)
            : base(ParameterType.Or, parameter1, parameter2)
        {
        }
    }

    /// <summary>The filter does not hold.</summary>
    public class NotParameter : FilterParameter
    {
        private readonly FilterParameter _parameter;

        public NotParameter(FilterParameter parameter)
            : base(ParameterType.Not, (string)null)
        {
            _parameter = parameter;
        }

        public FilterParameter Parameter
        {
            get { return _parameter; }
        }
    }
}
