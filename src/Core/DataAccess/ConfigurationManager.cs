namespace TrackIt.Core.DataAccess
{
    using System;
    using System.IO;
    using System.Xml;
    using TrackIt.Core.Configuration;

    /// <summary>
    /// The component's settings, read once from DataAccess.config in the application's base
    /// directory. Each section is parsed on first use and cached for the process.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// The settings file's name; a program ships its own copy of it beside itself.
        /// </summary>
        private const string FileName = "DataAccess.config";

        private static readonly Lazy<ConfigurationSection> _document =
            new Lazy<ConfigurationSection>(Load);
        private static readonly Lazy<ConfigurationSection> _root =
            new Lazy<ConfigurationSection>(() => Document.GetSubsection("DataAccess"));
        private static readonly Lazy<GeneralConfiguration> _general =
            new Lazy<GeneralConfiguration>(() => new GeneralConfiguration(Root.GetSubsection("General")));
        private static readonly Lazy<NHibernateConfiguration> _nhibernate =
            new Lazy<NHibernateConfiguration>(() => new NHibernateConfiguration(Root.GetSubsection("NHibernate")));
        private static readonly Lazy<DeploymentSpecConfiguration> _deploymentSpec =
            new Lazy<DeploymentSpecConfiguration>(() => new DeploymentSpecConfiguration(Root.GetSubsection("DeploymentSpec")));
        private static readonly Lazy<ConnectionInformationConfiguration> _connectionInformation =
            new Lazy<ConnectionInformationConfiguration>(() => new ConnectionInformationConfiguration(Root.GetSubsection("ConnectionInformation")));

        /// <summary>
        /// The component's root section (DeploymentSpec, General, NHibernate, ConnectionInformation).
        /// </summary>
        public static ConfigurationSection Root
        {
            get { return _root.Value; }
        }

        public static GeneralConfiguration General
        {
            get { return _general.Value; }
        }

        public static NHibernateConfiguration NHibernate
        {
            get { return _nhibernate.Value; }
        }

        public static DeploymentSpecConfiguration DeploymentSpec
        {
            get { return _deploymentSpec.Value; }
        }

        public static ConnectionInformationConfiguration ConnectionInformationConfiguration
        {
            get { return _connectionInformation.Value; }
        }

        /// <summary>
        /// The whole file: the component's root section and the component framework's section.
        /// </summary>
        internal static ConfigurationSection Document
        {
            get { return _document.Value; }
        }

        /// <summary>
        /// The Value attribute of the named parameter; null when the parameter, the attribute or
        /// the text is missing.
        /// </summary>
        internal static string GetValue(ConfigurationSection section, string name)
        {
            ConfigurationParameter parameter = section.GetParameter(name);
            ConfigurationAttribute attribute = parameter == null ? null : parameter.GetAttribute("Value");
            return attribute == null || attribute.Value.Length == 0 ? null : attribute.Value;
        }

        private static ConfigurationSection Load()
        {
            XmlDocument document = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(Path.Combine(AppContext.BaseDirectory, FileName), settings))
            {
                document.Load(reader);
            }
            return new ConfigurationSection(document.DocumentElement);
        }
    }
}
