namespace TrackIt.Framework.Component
{
    /// <summary>
    /// How a component's implementation instances are created. Each name, followed by
    /// "InstanceCreationStrategy", names the component framework parameter giving the strategy class.
    /// </summary>
    public enum InstanceCreationStrategyType
    {
        Undefined,
        Singleton,
        PerMethodCall
    }
}
