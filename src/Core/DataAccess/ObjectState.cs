/*
 * Snapshots an NHibernate session's first-level cache when constructed: entity and collection
 * counts plus the text of each key, all read once from session.Statistics. Later loads or
 * evictions in the session do not change a snapshot already taken.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Stat;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// What a session holds when it is taken: its entities and collections (from the session's
    /// statistics).
    /// </summary>
    public class ObjectState
    {
        private readonly int _entityCount;
        private readonly int _collectionCount;
        private readonly List<string> _entityKeys = new List<string>();
        private readonly List<string> _collectionKeys = new List<string>();

        public ObjectState(ISession session)
        {
            // Counts and keys come from the same statistics object, so a snapshot taken with no
            // concurrent session use has counts equal to the key list lengths.
            ISessionStatistics statistics = session.Statistics;
            _entityCount = statistics.EntityCount;
            _collectionCount = statistics.CollectionCount;
            // Keys are copied as strings, so the snapshot holds no reference into the session.
            foreach (var key in statistics.EntityKeys)
            {
                _entityKeys.Add(key.ToString());
            }
            foreach (var key in statistics.CollectionKeys)
            {
                _collectionKeys.Add(key.ToString());
            }
        }

        public int EntityCount
        {
            get { return _entityCount; }
        }

        public int CollectionCount
        {
            get { return _collectionCount; }
        }

        /// <summary>The entities, e.g. "EntityKey[Ns.Customer#7]".</summary>
        public IList<string> EntityKeys
        {
            // The internal list itself is returned, so a caller's additions or removals change
            // this snapshot.
            get { return _entityKeys; }
        }

        /// <summary>The collections, e.g. "CollectionKey[Ns.Customer.Orders#7]".</summary>
        public IList<string> CollectionKeys
        {
            get { return _collectionKeys; }
        }
    }
}
