using System.Collections;

namespace TrackIt.Utility.Filter
{
    /// <summary>
    /// A filter on a query. Used as is for IsNull and IsNotNull (on PropertyName) and for
    /// Conjunction and Disjunction (over Parameters); the subclasses carry the other kinds.
    /// </summary>
    public class FilterParameter
    {
        private readonly ParameterType _type;
        private readonly string _propertyName;
        private readonly IList _parameters;

        /// <summary>A filter on one property, e.g. <c>new FilterParameter(ParameterType.IsNull, "Name")</c>.</summary>
        public FilterParameter(ParameterType type, string propertyName)
        {
            _type = type;
            _propertyName = propertyName;
            _parameters = new ArrayList();
        }

        /// <summary>A Conjunction or Disjunction of the given filters.</summary>
        public FilterParameter(ParameterType type, IList parameters)
        {
            _type = type;
            _parameters = parameters;
        }

        public ParameterType Type
        {
            get { return _type; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>The child filters of a Conjunction or Disjunction.</summary>
        public IList Parameters
        {
            get { return _parameters; }
        }
    }
}
