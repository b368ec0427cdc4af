namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Base of entities that keep the session they were loaded in, for later lazy loading.
    /// Data access sets _session by reflection (protected, so a subclass or proxy type finds it).
    /// </summary>
    public abstract class LazyPersistentObject
    {
        protected DBSession _session;
    }

    /// <summary>
    /// Base of lockable entities that keep the session they were loaded in. The members are
    /// virtual so that NHibernate proxies can serve them.
    /// </summary>
    public abstract class LockableLazyPersistentObject : ILockableObject
    {
        protected DBSession _session;

        public virtual string LockedBy { get; set; }

        public virtual bool WasLocked { get; set; }
    }
}
