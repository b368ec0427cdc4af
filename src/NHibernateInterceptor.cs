namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System;
    using NHibernate;
    using NHibernate.Type;
    using System.Reflection;

    /// <summary>
    /// NHibernate interceptor that sets the DBSession on lazily loaded persistent objects
    /// </summary>
    [Serializable]
    public class NHibernateInterceptor : EmptyInterceptor, IProviderInterceptor
    {
        DBSession _session = null;

        public NHibernateInterceptor()
        {
        }
        
        public NHibernateInterceptor(DBSession session)
        {
            this._session = session;
        }

        public DBSession DBSession
        {
            get
            {
                return _session;
            }
            set
            {
                _session = value;
            }
        }

        public override bool OnLoad(object entity,
        object id,
        object[] state,
        string[] propertyNames,
        IType[] types)
        {
            // Set the DBSession on any lazy object that is being loaded - this allows
            // us to set the DB Session back on them when they are loaded after the session
            // has closed.  We get this from the interceptor bc we don't have the DB Session
            // at deserialization
            if (entity is LazyPersistentObject || entity is LockableLazyPersistentObject)
            {
                SetDBSessionOnEntity(entity);
            }

            // Returning false tells NHibernate the entity state was not modified.
            return false;
        }

        private void SetDBSessionOnEntity(object entity)
        {
            // Reflection depends on a private instance field named "_session" declared on the
            // entity's runtime type. GetField does not return private fields declared on base
            // classes, so if that field is not found, SetValue throws NullReferenceException.
            FieldInfo sessionField = entity.GetType().GetField("_session", BindingFlags.NonPublic | BindingFlags.Instance);
            sessionField.SetValue(entity, _session);
        }
    }
}
