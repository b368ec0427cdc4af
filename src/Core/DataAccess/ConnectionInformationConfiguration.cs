/*
 * Turns the ConnectionInformation section into objects: its Default subsection becomes one
 * ConnectionInformation, whose ConnectionString is read once, at construction, from the
 * ConnectionString parameter's Value attribute.
 */
namespace TrackIt.Core.DataAccess
{
    using TrackIt.Core.Configuration;

    /// <summary>
    /// The ConnectionInformation section: the session factory's connection.
    /// </summary>
    public class ConnectionInformationConfiguration
    {
        public ConnectionInformationConfiguration(ConfigurationSection section)
        {
            // Only the Default subsection is read, so any other subsection in this section is
            // never turned into a connection.
            Default = new ConnectionInformation(section.GetSubsection("Default"));
        }

        public ConnectionInformation Default { get; }
    }

    /// <summary>
    /// One named connection.
    /// </summary>
    public class ConnectionInformation
    {
        public ConnectionInformation(ConfigurationSection section)
        {
            ConnectionString = ConfigurationManager.GetValue(section, "ConnectionString");
        }

        public string ConnectionString { get; }
    }
}
