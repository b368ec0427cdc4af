namespace TrackIt.Core.Configuration
{
    using System.Xml;

    /// <summary>
    /// A settings section: one XML element. Its child elements are its subsections and its
    /// parameters, each found by its element name.
    /// </summary>
    public class ConfigurationSection
    {
        private readonly XmlElement _element;

        public ConfigurationSection(XmlElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The XML element this section reads.
        /// </summary>
        public XmlElement Element
        {
            get { return _element; }
        }

        /// <summary>
        /// The child section of that name, or null when there is none.
        /// </summary>
        public ConfigurationSection GetSubsection(string name)
        {
            XmlElement child = _element[name];
            return child == null ? null : new ConfigurationSection(child);
        }

        /// <summary>
        /// The parameter of that name, or null when there is none. A parameter element without
        /// attributes is a list parameter whose values are its child elements.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            XmlElement child = _element[name];
            if (child == null)
            {
                return null;
            }
            return child.HasAttributes ? new ConfigurationParameter(child) : new ListConfigurationParameter(child);
        }
    }
}
