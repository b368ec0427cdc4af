namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// An entity that RetrieveObject can lock pessimistically by writing a lock holder into it.
    /// </summary>
    public interface ILockableObject
    {
        /// <summary>Who holds the lock; null when unlocked.</summary>
        string LockedBy { get; set; }

        /// <summary>True when the last retrieve took the lock.</summary>
        bool WasLocked { get; set; }
    }
}
