namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Hands out instances of a class named by its assembly-qualified name.
    /// </summary>
    public interface IInstanceCreationStrategy
    {
        object GetInstance(string className);
    }
}
