using System;
using System.Collections.Generic;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// The tests' lockable, versioned entity (mapped in TestEntities.hbm.xml).
    /// </summary>
    public class TestItem : LockableLazyPersistentObject
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string Name { get; set; }
        public virtual int Amount { get; set; }
        public virtual int Budget { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual IList<TestNote> Notes { get; set; } = new List<TestNote>();

        /// <summary>
        /// The DBSession the component handed to this object.
        /// </summary>
        public virtual DBSession Session
        {
            get { return _session; }
        }
    }

    /// <summary>
    /// The tests' plain (not lockable) entity.
    /// </summary>
    public class TestNote : LazyPersistentObject
    {
        public virtual int Id { get; set; }
        public virtual string Text { get; set; }
        public virtual TestItem Item { get; set; }

        /// <summary>
        /// The DBSession the component handed to this object.
        /// </summary>
        public virtual DBSession Session
        {
            get { return _session; }
        }
    }
}
