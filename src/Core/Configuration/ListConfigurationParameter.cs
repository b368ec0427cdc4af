namespace TrackIt.Core.Configuration
{
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// A parameter holding a list: the text of each of its child elements, in order.
    /// </summary>
    public class ListConfigurationParameter : ConfigurationParameter
    {
        private readonly List<string> _value = new List<string>();

        public ListConfigurationParameter(XmlElement element)
            : base(element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                {
                    _value.Add(child.InnerText.Trim());
                }
            }
        }

        /// <summary>
        /// The list's values.
        /// </summary>
        public IList<string> Value
        {
            get { return _value; }
        }
    }
}
