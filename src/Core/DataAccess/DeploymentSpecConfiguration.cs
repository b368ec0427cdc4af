namespace TrackIt.Core.DataAccess
{
    using System;
    using TrackIt.Core.Configuration;
    using TrackIt.Framework.Component;

    /// <summary>
    /// The DeploymentSpec section: which class implements the component and how it is created.
    /// </summary>
    public class DeploymentSpecConfiguration
    {
        public DeploymentSpecConfiguration(ConfigurationSection section)
        {
            ImplementationClass = ConfigurationManager.GetValue(section, "ImplementationClass");
            InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(
                typeof(InstanceCreationStrategyType), ConfigurationManager.GetValue(section, "InstanceCreationStrategy"));
            InterceptorClass = ConfigurationManager.GetValue(section, "InterceptorClass");
        }

        /// <summary>
        /// Assembly-qualified name of the implementation class.
        /// </summary>
        public string ImplementationClass { get; }

        public InstanceCreationStrategyType InstanceCreationStrategy { get; }

        /// <summary>
        /// Assembly-qualified name of a DataAccessInterceptor subclass; null for the default.
        /// </summary>
        public string InterceptorClass { get; }
    }
}
