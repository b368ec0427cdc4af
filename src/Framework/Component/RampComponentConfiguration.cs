namespace TrackIt.Framework.Component
{
    using TrackIt.Core.Configuration;

    /// <summary>
    /// The component framework's own settings: the ComponentFramework section of DataAccess.config,
    /// one "&lt;Strategy&gt;InstanceCreationStrategy" parameter per creation strategy (attribute Class).
    /// </summary>
    public static class RampComponentConfiguration
    {
        private static ConfigurationSection _section;

        public static ConfigurationSection GetComponentFrameworkConfigurationSection()
        {
            return _section ?? (_section = TrackIt.Core.DataAccess.ConfigurationManager.Document.GetSubsection("ComponentFramework"));
        }
    }
}
