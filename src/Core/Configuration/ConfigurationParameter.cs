namespace TrackIt.Core.Configuration
{
    using System.Xml;

    /// <summary>
    /// A settings parameter: an XML element whose attributes carry its values.
    /// </summary>
    public class ConfigurationParameter
    {
        private readonly XmlElement _element;

        public ConfigurationParameter(XmlElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The attribute of that name, or null when there is none.
        /// </summary>
        public ConfigurationAttribute GetAttribute(string name)
        {
            XmlAttribute attribute = _element.Attributes[name];
            return attribute == null ? null : new ConfigurationAttribute(attribute.Name, attribute.Value);
        }
    }

    /// <summary>
    /// One named value of a parameter.
    /// </summary>
    public class ConfigurationAttribute
    {
        private readonly string _name;
        private readonly string _value;

        public ConfigurationAttribute(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
