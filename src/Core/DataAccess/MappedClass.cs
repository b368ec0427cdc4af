using System.Collections.Generic;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The mapping of one persistent class: its table, identifier and properties.
    /// </summary>
    public class MappedClass
    {
        private readonly List<MappedProperty> _mappedProperties = new List<MappedProperty>();

        public string SchemaName { get; set; }

        public string TableName { get; set; }

        /// <summary>The full name of the mapped class.</summary>
        public string ClassName { get; set; }

        public MappedProperty IdentifierProperty { get; set; }

        /// <summary>Every mapped property, the identifier first.</summary>
        public IList<MappedProperty> MappedProperties
        {
            get { return _mappedProperties; }
        }

        public void AddMappedProperty(MappedProperty property)
        {
            _mappedProperties.Add(property);
        }
    }
}
