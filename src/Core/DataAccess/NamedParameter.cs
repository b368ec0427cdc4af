using NHibernate.Type;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A named query parameter; a collection value is bound as a list (for IN clauses).
    /// </summary>
    public class NamedParameter
    {
        private readonly string _name;
        private readonly object _value;
        private readonly IType _providerType;

        public NamedParameter(string name, object value)
            : this(name, value, null)
        {
        }

        /// <summary>Binds the value with the given NHibernate type.</summary>
        public NamedParameter(string name, object value, IType providerType)
        {
            _name = name;
            _value = value;
            _providerType = providerType;
        }

        public string Name
        {
            get { return _name; }
        }

        public object Value
        {
            get { return _value; }
        }

        /// <summary>The NHibernate type to bind with, or null to let NHibernate guess it.</summary>
        public IType ProviderType
        {
            get { return _providerType; }
        }
    }
}
