/*
 * Holds ten strings describing one component instance, all set once in the constructor and read
 * through get-only properties.
 */
namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Describes a component instance: where it runs, what implements it, which version.
    /// </summary>
    public class InstanceInformation
    {
        /// <summary>
        /// Arguments are stored exactly as given, with no checks, so null or empty values pass
        /// through. All ten parameters are strings, so two swapped arguments still compile and
        /// silently land in the wrong properties.
        /// </summary>
        public InstanceInformation(string applicationName, string componentName, string componentType,
            string instanceName, string hostName, string processId, string endpoint,
            string implementationClassName, string instanceType, string version)
        {
            ApplicationName = applicationName;
            ComponentName = componentName;
            ComponentType = componentType;
            InstanceName = instanceName;
            HostName = hostName;
            ProcessId = processId;
            Endpoint = endpoint;
            ImplementationClassName = implementationClassName;
            InstanceType = instanceType;
            Version = version;
        }

        public string ApplicationName { get; }

        public string ComponentName { get; }

        public string ComponentType { get; }

        public string InstanceName { get; }

        public string HostName { get; }

        public string ProcessId { get; }

        public string Endpoint { get; }

        public string ImplementationClassName { get; }

        /// <summary>
        /// A <see cref="ComponentInstanceType"/> name, such as "Local".
        /// </summary>
        public string InstanceType { get; }

        public string Version { get; }
    }
}
