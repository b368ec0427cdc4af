using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Reflection;
using System.Reflection.Emit;
using NHibernate;
using NHibernate.Cfg;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Filter;
using NHibernate.Cache.Entry;
using CacheFactory = NHibernate.Cache.CacheFactory;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Cache;
using NHibernate.UserTypes;

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    /// <summary>
	/// Provides NHibernate Implementation of Data Access Services
	/// </summary>
	internal sealed class NHibernateDataAccessImpl : DataAccess
	{
		#region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NHibernateDataAccessImpl()
		{
        }

		#endregion

		#region DataAccess Overrides

		#region Class Mapping

        /// <summary>
        /// Adds an Assembly to the list of Assemblies that will be searched for 
        /// HBM mapping files during initialization.
        /// </summary>
        /// <param name="assemblyName">Filename of the Assembly to be included for HBM mappings.</param>
        public override void AddAssembly(string assemblyName)
        {
            Log.Debug("Adding Assembly: " + assemblyName);
            _assemblies.Add(assemblyName);
        }

        /// <summary>
        /// Adds a specific mapping file and assembly to the configuration which will
        /// also be considered when building the Session factory.
        /// </summary>
        /// <param name="fileName">Filename of an HBM mapping file.</param>
        /// <param name="assemblyName">Filename of the Assembly containing the mapping file.</param>
        public void AddMapping(string fileName, string assemblyName)
        {
            Log.Debug("Adding Mapping: resource: " + fileName + " , assembly: " + assemblyName);
            _mappings.Add(fileName, assemblyName);
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Sets an NHibernate Configuration property to be used during configuration before 
        /// building the NHibernate Session Factory.
        /// </summary>
        /// <param name="propertyName">Name of the property to set.</param>
        /// <param name="propertyValue">Value of the property to set.</param>
        public override void SetConfigProperty(string propertyName, string propertyValue)
        {
            // Only the exact key connection.connection_string is masked. Secrets under other keys
            // are logged as given.
            Log.Debug("Setting Config Property " + propertyName + " = " + (propertyName == "connection.connection_string" ? "********" : propertyValue));
            // Hashtable.Add throws when a key is set twice, so each property can be set only once
            // per init.
            _configProperties.Add(propertyName, propertyValue);
        }

        /// <summary>
        /// Gets an NHibernate Configuration property to be used during configuration before 
        /// building the NHibernate Session Factory.
        /// </summary>
        /// <param name="propertyName">Name of the property to get.</param>
        public override string GetConfigProperty(string propertyName)
        {
            // Returns null when the property was never set.
            return (string)_configProperties[propertyName];
        }
        /// <summary>
        /// Creates a new Object.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="o">Object to be Created.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object CreateObject(SecurityCredentials credentials, object o)
        {
            DBSession s = null;
            object objectToCreate = null;
            try
            {
                // Every credential-based overload opens a fresh session, connects it for one call
                // and always closes it in finally, so objects returned there are detached.
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    objectToCreate = CreateObject(s, o);
                }
            }
            finally
            {
                if (s != null)
                {
                    // CloseSession flushes by default, so work done in the using block is written
                    // even though no transaction is handled here.
                    CloseSession(s);
                }
            }
            return objectToCreate;
        }

        /// <summary>
        /// Creates a new Object.
        /// </summary>
        /// <param name="s">The DBSession to be used for creation.</param>
        /// <param name="o">Object to be Created.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object CreateObject(DBSession s, object o)
        {
            object returnObject = null;
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                returnObject = session.Save(o);
                SetDBSession(o,s);
            }
            catch (HibernateException e)
            {
                // The id in the error comes from the object's private _id field. It is 0 when that
                // field is absent or cannot be converted.
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
            return returnObject;
        }

        /// <summary>
        /// Creates a new Object and refresh the ID.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="o">Object to be Created.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object CreateAndLoadObject(SecurityCredentials credentials, object o)
        {
            DBSession s = null;
            object objectToCreate = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    objectToCreate = CreateAndLoadObject(s, o);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return objectToCreate;
        }

        /// <summary>
        /// Creates a new Object using a DBSession.
        /// </summary>
        /// <param name="s">The DBSession to be used for creation.</param>
        /// <param name="o">Object to be Created.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object CreateAndLoadObject(DBSession s, object o)
        {
            object returnObject = null;
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                var ID = session.Save(o);
                // Load after Save returns the instance already in the session, so the result is
                // the saved object, now carrying its generated id.
                returnObject = session.Load(o.GetType(), ID);
                SetDBSession(returnObject, s);
            }
            catch (NHibernate.HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
            return returnObject;
        }

        /// <summary>
        /// Persists a single, possibly dirty object.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="o">Object to be Updated.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void PersistObject(SecurityCredentials credentials, object o)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    PersistObject(s, o);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }

        /// <summary>
        /// Persists a single, possibly dirty object.
        /// </summary>
        /// <param name="s">The DBSession to be used for persisting.</param>
        /// <param name="o">Object to be Updated.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void PersistObject(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // SaveOrUpdate inserts transient objects and updates detached ones, whereas Update
                // would fail for an object not yet in the database.
                session.SaveOrUpdate(o);// this was changed from Update() -- I believe this method should call the lower level methods
				// and let them call the NHibernate methods...this also lets us handle transient objects (objects that do not currently
				// exist in the database -- Update() will fail in all cases, SaveOrUpdate() will perform the save method if necessary)
                SetDBSession(o, s);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Retrieves an object of the specified type, whose identifier is the value
        /// given in the third parameter.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of Object to be retrieved.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <returns>The object to retrieve.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object RetrieveObject(SecurityCredentials credentials, Type type, object id)
        {
            DBSession s = null;
            object retrievedObject = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObject = RetrieveObject(s, type, id, null);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObject;
        }
        /// <summary>
        /// Retrieves an object of the specified type, whose identifier is the value
        /// given in the third parameter.
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the object.</param>
        /// <param name="type">Type of Object to be retrieved.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <returns>The object to retrieve.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object RetrieveObject(DBSession s, Type type, object id)
        {
            return RetrieveObject(s, type, id, null);
        }

        /// <summary>
        /// Retrieves an object of the specified type, whose identifier is the value
        /// given in the third parameter.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of Object to be retrieved.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <param name="lockIdentifier">Sets the lock identifier on the retrieved object.</param>
        /// <returns>The object to retrieve.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object RetrieveObject(SecurityCredentials credentials, Type type, object id,
            string lockIdentifier)
        {
            DBSession s = null;
            object retrievedObject = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObject = RetrieveObject(s, type, id, lockIdentifier);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObject;
        }

        /// <summary>
        /// Retrieves an object of the specified type, whose identifier is the value
        /// given in the fourth parameter.
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the object.</param>
        /// <param name="type">Type of Object to be retrieved.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <param name="lockIdentifier">Sets the lock identifier on the retrieved object.</param>
        /// <returns>The object to retrieve.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object RetrieveObject(DBSession s, Type type, object id, string lockIdentifier)
        {
			
            object retrievedObject = null;
            try
            {
				
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // Load can return an uninitialised proxy; it is initialised here, so an id that
                // does not exist ends in ObjectNotFoundException and the object stays usable once
                // the session is closed.
                retrievedObject = session.Load(type, id);
                NHibernateUtil.Initialize(retrievedObject);
                SetDBSession(retrievedObject,s);
                // A null lock identifier means a plain load with no locking.
                if (lockIdentifier != null)
                {
					
                    // Asking to lock a type that does not implement ILockableObject is an error,
                    // not a no-op.
                    if (!(retrievedObject is ILockableObject))
                    {
                        throw new PessimisticLockException(DataAccessErrorCode.PessimisticLockError,
                            type.ToString(), id);
                    }
                    ILockableObject lockedObject = (ILockableObject)retrievedObject;
                    // An object that already has LockedBy set is returned as is, even if another
                    // identifier holds the lock. Only WasLocked stays unset, which tells the
                    // caller that this call did not take the lock.
                    if (lockedObject.LockedBy != null) //already locked...don't change it
                    {
                        Log.Debug("Object already locked: " + type.FullName + ":" + id);
                    }
                    else
                    {
                        try
                        {
							
                            Log.Debug("Attempting to lock Object: " + type.FullName + ":" + id);
                            lockedObject.LockedBy = lockIdentifier;
                            session.Update(lockedObject);
                            // The flush writes the lock column immediately, so it reaches the
                            // database within this call and not at some later flush.
                            session.Flush();
                            // WasLocked is set only after the flush succeeds.
                            lockedObject.WasLocked = true;
                            retrievedObject = lockedObject;
                        }
                        catch (HibernateException e)
                        {
                            Log.Error(e.Message + ":Error attempting to lock object: " + type.FullName + ":" + id);
                            throw new DataAccessException(DataAccessErrorCode.PessimisticLockError, type.ToString(), id);
                        }
                    }
                }
            }
            catch (NHibernate.ObjectNotFoundException e)
            {
				
                throw new ObjectNotFoundException(e, DataAccessErrorCode.NoObjectFoundError);
            }
            catch (NHibernate.HibernateException e)
            {
				
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, id);
            }
            catch (InvalidSessionException)
            {
				
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);	
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }

			
            return retrievedObject;
        }

        /// <summary>
        /// Refreshes the state of the instance from the database by re-reading from the database.
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the object.</param>
        /// <param name="o">The object to be refreshed.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void RefreshObject(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                session.Refresh(o);
                SetDBSession(o, s);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Unlocks a pessimistically locked object.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of Object to be unlocked.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void UnlockObject(SecurityCredentials credentials, Type type, object id)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    UnlockObject(s, type, id);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }
        /// <summary>
        /// Unlocks a pessimistically locked object.
        /// </summary>
        /// <param name="s">The DBSession to be used for unlocking the object.</param>
        /// <param name="type">Type of Object to be unlocked.</param>
        /// <param name="id">The identifier of the object.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void UnlockObject(DBSession s, Type type, object id)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // The object is loaded and unlocked whatever the current lock holder is; the
                // identifier is not compared.
                object retrievedObject = session.Load(type, id);
                if (!(retrievedObject is ILockableObject))
                {
                    throw new PessimisticLockException(DataAccessErrorCode.PessimisticLockError,
                        type.ToString(), id);
                }
                ILockableObject objectToUnlock = (ILockableObject) retrievedObject;
                // The lock column is cleared only when it is set. Update schedules the change but
                // does not flush, so it reaches the database at the session's next flush or close.
                if (objectToUnlock.LockedBy != null) //already unlocked...don't do anything

                {
                    objectToUnlock.LockedBy = null;
                    session.Update(objectToUnlock);
                }
            }
            catch (NHibernate.HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, id);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Retrieves a collection of all objects of the given type.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(SecurityCredentials credentials, Type type)
        {
            DBSession s = null;
            IList retrievedObjects = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObjects = RetrieveObjects(s, type, new ArrayList(), new ArrayList(),-1,-1);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObjects;
        }

        /// <summary>
        /// Retrieves a collection of all objects of the given type.
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type)
        {
            return RetrieveObjects(s, type, new ArrayList(), new ArrayList(), -1, -1);
        }
        /// <summary>
        /// Retrieves a collection of all objects of the given type, subject to the provided parameters
        /// and ordered by the provided ordering.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters,
            IList orders)
        {
            DBSession s = null;
            IList retrievedObjects = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObjects = RetrieveObjects(s, type, parameters, orders, -1, -1);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObjects;
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided parameters 
        /// and ordered by the provided ordering
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders)
        {
            return RetrieveObjects(s, type, parameters, orders, -1, -1);
        }


        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided parameters 
        /// and ordered by the provided ordering
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <param name="pageSize">The size of the pages. Use this parameter when you want the results
        /// to be split into pages.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize)
        {
            return RetrieveObjects(s, type, parameters, orders, pageSize, -1);
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided parameters 
        /// and ordered by the provided ordering
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <param name="pageSize">The page size. Use this parameter when you want the results
        /// to be split into pages.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters,
            IList orders, int pageSize)
        {
            DBSession s = null;
            IList retrievedObjects = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObjects = RetrieveObjects(s, type, parameters, orders, pageSize, -1);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObjects;
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided parameters 
        /// and ordered by the provided ordering
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <param name="pageSize">The page size. Use this parameter when you want the results
        /// to be split into pages.</param>
        /// <param name="pageNum">Specific page number to retrieve.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters,
            IList orders, int pageSize, int pageNum)
        {
            DBSession s = null;
            IList retrievedObjects = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retrievedObjects = RetrieveObjects(s, type, parameters, orders, pageSize, pageNum);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retrievedObjects;
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided parameters 
        /// and ordered by the provided ordering
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="parameters">List of parameters to further restrict the list of
        /// retrieved objects.</param>
        /// <param name="orders">List defining the sorting ordering of the retrieved objects.</param>
        /// <param name="pageSize">The page size. Use this parameter when you want the results
        /// to be split into pages.</param>
        /// <param name="pageNum">Specific page number to retrieve.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize,
            int pageNum)
        {
            IList retrievedObjects;
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                ICriteria iCriteria = session.CreateCriteria(type);
                // The query cache is used only when caching was configured at initialisation and
                // the session asks for it.
                if (_cachingEnabled && s.UseProviderCachingForQueries)
                {
                    iCriteria.SetCacheable(true);
                }

                if (parameters != null)
                {
                    foreach (FilterParameter parm in parameters)
                    {
                        ICriterion criterion = ConvertParameter(parm);
                        if (criterion == null)
                        {
                            // A filter that converts to null aborts the whole query with
                            // InvalidFilterParameter rather than being silently dropped.
                            throw new DataAccessException(DataAccessErrorCode.InvalidFilterParameter);
                        }
                        iCriteria.Add(criterion);
                    }
                }

                if (orders != null)
                {
                    foreach (Order order in orders)
                    {
                        // A direction is ascending only when it equals the exact string
                        // "Ascending". Any other value, including different casing, sorts
                        // descending.
                        NHibernate.Criterion.Order iOrder = new NHibernate.Criterion.Order(order.PropertyName, order.Direction.Equals("Ascending"));
                        iCriteria.AddOrder(iOrder);
                    }
                }
				
				// The distinct-root transformer collapses duplicate root rows caused by joined
				// collections. It runs on the client after the rows are fetched, so a page can
				// hold fewer than pageSize distinct objects.
				iCriteria.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);
				
                // A value of -1 or 0 for either argument means no limit and no offset; this is
                // what the shorter overloads pass.
                if (pageSize > 0)
                {
                    Log.Debug("Setting Page Size = " + pageSize);
                    iCriteria.SetMaxResults(pageSize);
                }
                if (pageNum > 0)
                {
                    Log.Debug("Setting Page Number " + pageNum);
                    // The page number is 1-based. For example, pageSize 25 with pageNum 3 skips 50
                    // rows and returns rows 51 to 75.
                    iCriteria.SetFirstResult(pageSize*(pageNum - 1));
                }

				retrievedObjects = iCriteria.List();		
				
                foreach (var retrievedObject in retrievedObjects)
                {
                    SetDBSession(retrievedObject, s);
                }
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }			
			return retrievedObjects;
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided list of IDs
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="id">List of Ids to restrict the list of objects to.
        /// retrieved objects.</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type, List<Int32> ids)
        {
            return RetrieveObjects(s, type, ids, DataAccess.ConfigurationManager.General.SQLInClauseBatchSize);
        }

        /// <summary>
        /// Retrieves a list of all objects of the given type, subject to the provided list of IDs
        /// </summary>
        /// <param name="s">The DBSession to be used for retrieving the objects.</param>
        /// <param name="type">Type of objects to retrieve.</param>
        /// <param name="id">List of Ids to restrict the list of objects to.
        /// retrieved objects.</param>
        /// <param name="batchSize">This defines the number of IDs that should be placed into the
        /// IN clause.  If the number of IDs to return is > batchSize, the queries will be batched</param>
        /// <returns>A collection of all objects retrieved.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList RetrieveObjects(DBSession s, Type type, List<Int32> ids, Int32 batchSize)
        {
            IList returnObjects = new ArrayList();
            MappedClass mappedClass = this.GetMappedClass(type.FullName);
            // An unmapped type is logged and yields an empty list; no exception is thrown.
            if (mappedClass == null)
            {
                Log.Error("ERROR: Type passed to RetrieveObjects() is not mapped: {0}", type.FullName);
                return returnObjects;
            }
            
            
            //batch results into quereies with a limited number of IDs to avoid overflowing the allowable parameters (2,100)
            for (Int32 i = 0; i < ids.Count; i += batchSize)
            {
            	// The count is the full batch size except for the last slice. For example, 2,500
            	// ids with a batch size of 1,000 give slices of 1,000, 1,000 and 500.
            	Int32 count = ids.Count > (i + batchSize) ? batchSize : ids.Count - i;
            	List<Int32> idsForQuery = ids.GetRange(i, count);
                ArrayList parameters = new ArrayList();
                NamedParameter nParm = new NamedParameter("idList", idsForQuery);
                parameters.Add(nParm);
                // The HQL is built from the mapped class name and identifier property name, not
                // from caller input. For example, it reads "from X c where c.Id in (:idList)".
                String HQL = String.Format(RetrieveByIdsHQLTemplate, mappedClass.ClassName, mappedClass.IdentifierProperty.Name);
            	Log.Debug("Executing HQL Query: {0} for {1} id(s)", HQL, idsForQuery.Count);
                // Each batch runs as its own query and the results are concatenated in batch
                // order. An id that appears in two batches can therefore produce the same object
                // twice.
                IList retrievedObjects = ExecuteQuery(s, HQL, parameters);
	            foreach (var retrievedObject in retrievedObjects)
	            {
	                returnObjects.Add(retrievedObject);
	            }
            }
            
            return returnObjects;    
        }


        /// <summary>
        /// Updates a group of connected objects that are brought to 
        /// this instance of the Session.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="o">Object to be Updated.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void UpdateObject(SecurityCredentials credentials, object o)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    UpdateObject(s, o);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }

        /// <summary>
        /// Updates a group of connected objects that are brought to 
        /// this instance of the Session.
        /// </summary>
        /// <param name="s">The DBSession to be used for updating the object.</param>
        /// <param name="o">Object to be Updated.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void UpdateObject(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                session.Update(o);
                SetDBSession(o, s);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Executes a SQL query against the underlying data source.
        /// 
        /// To be used when the ad hoc SQL statement does not 
        /// return any results (delete/update/create/alter/drop)
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override int ExecuteSQLQuery(DBSession s, string sql)
        {
            // ExecuteUpdate returns the affected row count reported by the driver.
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).ExecuteUpdate());
        }


        /// <summary>
        /// Executes a SQL query and returns the query results as a unique result of the queries type.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <typeparam name="TResult">Query result type.</typeparam>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>SQL query results.</returns>
        public override TResult ExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql)
        {
            // UniqueResult throws if the query returns more than one row, and yields the default
            // value when there is no row.
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).UniqueResult<TResult>());
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as a unique result of the queries type.
        /// If you need to perform several statements or commands, you must use 
        /// DBSession.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <typeparam name="TResult">Query result type.</typeparam>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>SQL query results.</returns>
        public override TResult ExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql)
        {
            return ExecuteQuery(credentials, session => ExecuteSQLQueryAsUniqueResult<TResult>(session, sql));
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as an IList. 
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>Returns an IList populated with an IList of Objects for each row returned.
        /// The array is populated in the order the fields appear in the query.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql)
        {
            // Each row comes back as a dictionary keyed by column alias.
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).SetResultTransformer(Transformers.AliasToEntityMap).List());
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as an IList made up 
        /// of references to type T that are attached to the session. 
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>Returns an IList<T> populated with an ordered list of objects for each row returned.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList<T> ExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql)
        {
            // Rows are mapped to entities of type T, so the SQL must select every column T's
            // mapping needs.
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).AddEntity(typeof(T)).List<T>());
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as an unordered IList. 
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>Returns an IList populated with an IList of Objects for each row returned.
        /// The array is populated in the order the fields appear in the query.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteSQLQueryAsCollection(DBSession s, string sql)
        {
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).List());
        }
        /// <summary>
        /// Executes a SQL query and returns the query results as an unordered IList. 
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>Returns an IList populated with an IList of Objects for each row returned.
        /// The array is populated in the order the fields appear in the query.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql)
        {
            return ExecuteQuery(credentials, session => ExecuteSQLQueryAsCollection(session, sql));
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as an IList made up
        /// of wrapped TResults. 
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <returns>Returns an IList populated with an object for each row returned.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList<TResult> ExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql)
        {
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).List<TResult>());
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as a DataSet.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <param name="tableName">Used to provide the name of the first table in the DataSet results</param>
        /// <param name="convertUtcToLocal">Converts UTC datatimes to local for consumption [DEFAULTED=FALSE]</param>
        /// <returns>A DataSet containing a single table with a name provided in the tableName dataset</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal = false)
        {
            return ExecuteSQLQueryAsDataSet(s, sql, new[] { tableName }, convertUtcToLocal);
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as a DataSet.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <param name="tableName">Used to provide the name of the first table in the DataSet results</param>
        /// <param name="convertUtcToLocal">Converts UTC datatimes to local for consumption [DEFAULTED=FALSE]</param>
        /// <returns>A DataSet containing a single table with a name provided in the tableName dataset</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal = false)
        {
            return ExecuteQuery(credentials, session => ExecuteSQLQueryAsDataSet(session, sql, tableName, convertUtcToLocal));
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as a DataSet with the provided
        /// list of table names provided in the tables parameter.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <param name="tables">One or more tables to be included in the DataSet</param>
        /// <param name="convertUtcToLocal">Converts UTC datatimes to local for consumption [DEFAULTED=FALSE]</param>
        /// <returns>Returns a DataSet containing a table for each value in tables</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal = false)
        {
            DataSet retValue;

            retValue = ExecuteSQLQuery(s, sql, session =>
            {
                DataSet dataSet;
                using (var command = GetCommand(s, sql))
                {
                    var t = Log.TraceIn("Before ExecuteReader");// the next line is where we appear to wait for the wait handle 
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        try
                        {
                            Log.TraceOut(t, "After ExecuteReader");
                            dataSet = new DataSet();
                            foreach (var table in tables)
                            {
                                var tableStub = new TrackItDataTable();
                                tableStub.TableName = table;
                                dataSet.Tables.Add(tableStub);
                            }
                            var t2 = Log.TraceIn("Before Load");
                            // Tables are pre-created from the name list so that each result set of
                            // the command loads into the table at the same index. Extra result
                            // sets beyond the list are not loaded.
                            dataSet.Load(reader, LoadOption.OverwriteChanges, tables);
                            Log.TraceOut(t2, "After Load");
                            retValue = dataSet;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
                return dataSet;
            }, true);

            // The UTC conversion runs after the session work is finished and affects only the
            // first table.
            if (convertUtcToLocal)
                ConvertUtcToLocal(retValue);

            return retValue;
        }

        /// <summary>
        /// Executes a SQL query and returns the query results as a DataSet with the provided
        /// list of table names provided in the tables parameter.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="sql">The raw SQL query to be executed.</param>
        /// <param name="tables">One or more tables to be included in the DataSet</param>
        /// <param name="convertUtcToLocal">Converts UTC datatimes to local for consumption [DEFAULTED=FALSE]</param>
        /// <returns>Returns a DataSet containing a table for each value in tables</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal = false)
        {
            return ExecuteQuery(credentials, session => ExecuteSQLQueryAsDataSet(session, sql, tables, convertUtcToLocal));
        }


        /// <summary>
        /// Executes a SQL query and returns the results as defined by the function passed in to doQuery.
        /// If you need to perform several statements or commands, you must use 
        /// IDbConnection.CreateCommand or IDbCommand.ExecuteReader
        /// </summary>
        /// <typeparam name="TResult">Result's type which will be returned by doQuery() function [MANDATORY]</typeparam>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed. [OPTIONAL, could be null, ...]</param>
        /// <param name="doQuery">Function that process sql ad-hoc statement [MANDATORY].</param>
        /// <param name="setSecurityContext">Sets security context of user performing action equals to TRUE, null if not [DEFAULTED=FALSE].</param>
        /// <returns>Result custom type that would be returned by doQuery() function.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        private TResult ExecuteSQLQuery<TResult>(DBSession s, string sql, Func<ISession, TResult> doQuery, bool setSecurityContext = false)
        {
            if (Log.IsDebugLoggingEnabled && !string.IsNullOrEmpty(sql))
                Log.Debug("ExecuteSQLQuery SQL:" + sql);

            try
            {
                var session = SessionManager.GetSession(s);
                // Unlike the other entry points, this one also rejects a session that exists but
                // is no longer open. That makes raw SQL fail with DBSessionWasClosedError before
                // any command is built.
                if (session == null || !session.IsOpen)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }

                // The security context is pushed onto the connection before the query runs, so
                // server-side code sees the caller's identity. Callers that pass false run the
                // query under whatever context the connection already carries.
                if (setSecurityContext)
                {
                    SetSecurityContextOnSession(s);
                }

                return doQuery(session);
            }
            catch (HibernateException e)
            {
                // Only a SqlException directly inside the HibernateException is examined. Deeper
                // nesting is not unwrapped.
                if (e.InnerException != null && e.InnerException is SqlException)
                {
                    var sqlException = e.InnerException as SqlException;
                    // A SqlException with class 16 and number 3609 causes the session's current
                    // transaction to be disposed before the error is wrapped. The
                    // ProviderException is thrown either way.
                    if (sqlException.Class == 16 && sqlException.Number == 3609)
                    {
                        _transactionManager.DisposeTransaction(s.CurrentTransaction);
                    }
                }

                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Executes a query as defined by the function passed in to doQuery.
        /// </summary>
        /// <typeparam name="TResult">Result's type which will be returned by doQuery() function [MANDATORY]</typeparam>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="doQuery">Function that process sql ad-hoc statement [MANDATORY].</param>
        /// <returns>Result custom type that would be returned by doQuery() function.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        private TResult ExecuteQuery<TResult>(SecurityCredentials credentials, Func<DBSession, TResult> doQuery)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    // The session is disposed and then closed after doQuery returns or throws, so
                    // results must not depend on the session staying open.
                    return doQuery(s);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }

        /// <summary>
        /// Executes a SQL UPDATE, INSERT, DELETE.
        /// 
        /// You should transfer Array or Collection as parameter using the '?' character in your statement
        /// for SQL interpretation for an example
        /// 
        /// UPDATE mytable SET mycolumn = ? WHERE otherColumn IN ?
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed. [OPTIONAL, could be null, ...]</param>
        /// <param name="type">Type of the object to be updated [OPTIONAL, could be null, ...]</param>
        /// <returns>Returns the number of rows affected by the execution.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override int BatchUpdate(SecurityCredentials credentials, string sql, Type type)
        {
            return ExecuteQuery(credentials, session => BatchUpdate(session, sql, type));
        }

        /// <summary>
        /// Executes a SQL UPDATE, INSERT, DELETE querys.
        /// 
        /// You should transfer Array or Collection as parameter using the '?' character in your statement
        /// for SQL interpretation for an example
        /// 
        /// UPDATE mytable SET mycolumn = ? WHERE otherColumn IN ?
        /// </summary>
        /// <param name="s">The DBSession to be used for querying.</param>
        /// <param name="sql">The raw SQL query to be executed. [OPTIONAL, could be null, ...]</param>
        /// <param name="type">Type of the object to be updated [OPTIONAL, could be null, ...]</param>
        /// <returns>Returns the number of rows affected by the execution.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override int BatchUpdate(DBSession s, string sql, Type type)
        {
            // This overload ignores the type argument and, unlike ExecuteSQLQuery, sets the
            // security context.
            return ExecuteSQLQuery(s, sql, session => session.CreateSQLQuery(sql).ExecuteUpdate(), true);
        }

        #endregion

        #region Deleting

        /// <summary>
        /// Deletes a single instance by attempting to identify if the passed in object is in the 
        /// current DBSession and performing the delete operation directly, if not attempts a 
        /// merge and then a delete.  Security authorization is performed.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="o">Instance to be deleted.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void DeleteObject(SecurityCredentials credentials, object o)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    DeleteObject(s, o);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }

        /// <summary>
        /// Delete a transient instance by attempting to identify if the passed in object is in the 
        /// current DBSession and performing the delete operation directly, if not attempts a
        /// merge and then a delete.  
        /// </summary>
        /// <param name="s">The DBSession to be used for deleting the object.</param>
        /// <param name="o">Instance to be deleted.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void DeleteObject(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // The object is deleted as passed. Delete is scheduled and is executed at the next
                // flush or commit.
                session.Delete(o); 
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Delete a group of objects using HQL syntax
        /// Security authorization is performed.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="hql">Defines the query for deletion.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void DeleteObjects(SecurityCredentials credentials, string hql)
        {
            DBSession s = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    DeleteObjects(s, hql);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
        }

        /// <summary>
        /// Delete a group of objects using HQL syntax 
        /// </summary>
        /// <param name="s">The DBSession to be used for deleting the objects.</param>
        /// <param name="hql">Defines the query for deletion.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void DeleteObjects(DBSession s, string hql)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // The string is passed as an HQL query whose matching objects are deleted.
                session.Delete(hql);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        #endregion

        #region Misc Session Control Methods

        /// <summary>
        /// This method was added to avoid a specific problem we have with a bi-directional one-to-many mapping
        /// where the parent is defined in Person.hbm.xml and the children are defined in InbOutRecord.hbm.xml.
        /// The specific problem that occurs in this type of scenario is when a transient parent is assigned
        /// a collection of transient children.  The Parent -> Save() calls cascade down the session to save all
        /// the child collection objects as well...when the children are transient and refer back to the transient
        /// parent object -- a TransientObjectException occurs.  Evidently, the FlushEntity() method in DefaultFlushEntityEventListener
        /// does not call ScheduleUpdate() if ie.IsExistingTransient=true, ie.IsEntryFrozen=false.  We do not want to call
        /// Save() or Update() on the parent of the child collections to avoid this as those methods could have other unintended
        /// side-effects.  By having the calling method tell us that we should merge() rather than persist(), the merge() method
        /// handles the states appropriately, merging() the transient parent and the transient child objects into persistent
        /// values, but does not persist them in the database (we still need to call Update() to handle that part of it as well).
        /// </summary>
        /// <param name="s">The DBSession to be used for merging the object.</param>
        /// <param name="o">The object to be merged.</param>
        /// <returns>Merged object</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object Merge(DBSession s, object o)
        {
            object returnObject = null;
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // Merge returns a separate persistent instance and leaves the argument detached.
                // Callers must keep using the returned object.
                returnObject = session.Merge(o);
                SetDBSession(returnObject, s);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Unlike most operations, Merge, Attach, Detach and Clear skip the security
                // exception check, so security failures there surface as general data access
                // errors.
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
            return returnObject;
        }

        /// <summary>
        /// Adds a transient instance to the current session.  This will cascade to explicitly set cascade level.
        /// </summary>
        /// <param name="s">The DBSession to be used for attaching the object.</param>
        /// <param name="o">The object to be attached.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void Attach(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // Locking with LockMode.None reattaches a detached object without a database round
                // trip or version check. Its current state is taken as the persistent state.
                session.Lock(o, LockMode.None); //the first param to lock cannot be null...do this to set the object in current state
                SetDBSession(o, s);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Adds a collection of transient instances to the current session.  This will cascade to explicitly set cascade level.
        /// </summary>
        /// <param name="s">The DBSession to be used for attaching the objects.</param>
        /// <param name="objects">The collection of objects to be attached.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void Attach(DBSession s, IEnumerable objects)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                // Objects are attached one by one. A failure part-way leaves the earlier ones
                // attached to the session.
                foreach (object o in objects)
                {
                    session.Lock(o, LockMode.None); //the first param to lock cannot be null...do this to set the object in current state
                    SetDBSession(o, s);
                }
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Removes a persistent instance from the current session; changes to the transient instance are no longer refreshed.
        /// </summary>
        /// <param name="s">The DBSession to be used for detaching the object.</param>
        /// <param name="o">The persistent instance to be removed from session.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void Detach(DBSession s, object o)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                session.Evict(o);
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError, GetIdValue(o));
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Removes a collection of persistent instances from the current session; changes to the transient instance are no longer refreshed.
        /// </summary>
        /// <param name="s">The DBSession to be used for detaching the object.</param>
        /// <param name="objects">The persistent collection of instances to be removed from session.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void Detach(DBSession s, IEnumerable objects)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                foreach (object o in objects)
                {
                    session.Evict(o);
                }
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Completely clear the session. Does not flush() the session or close it.
        /// </summary>
        /// <param name="s">The DBSession to be used for clearing.</param>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void Clear(DBSession s)
        {
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                session.Clear();
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
        }

        /// <summary>
        /// Executes a SQL Stored Procedure.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="name">Name of the stored procedure to execute.</param>
        /// <param name="returnParameterName">Applicable for procedures which define a return value, otherwise it should be set to null.</param>
        /// <param name="parameters">List of parameters to be passed to the stored procedure.</param>
        /// <returns>
        /// List of results where index has the following meanings:
        ///  index == 0: List of records returned by the procedure, as a list of lists, where each item is the list of attributes (the ADO.NET record) of a lst.
        ///              if (returnParameterName == null AND no return infomration is needed) then the whole result is a list of ADO.NET records.
        ///  index == 1: List of change log transaction ids that were associated with this execution, if any.
        ///  Key = -1:   Return Value from the stored procedure, if applicable. 
        /// </returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object ExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName,
            IList parameters)
        {
            return ExecuteQuery(credentials, session => ExecuteProcedure(session, name, returnParameterName, parameters));
        }

        /// <summary>
        /// Executes a SQL Stored Procedure.
        /// </summary>
        /// <param name="s">The DBSession to be used for executing the stored procedure.</param>
        /// <param name="name">Name of the stored procedure to execute.</param>
        /// <param name="returnParameterName">Applicable for procedures which define a return value, otherwise it should be set to null.</param>
        /// <param name="parameters">List of parameters to be passed to the stored procedure.</param>
        /// <param name="setSecurityContext">Sets security context of user performing action equals to TRUE, null if not [DEFAULTED=TRUE].</param>
        /// <returns>
        /// List of results where index has the following meanings:
        ///  index == 0: List of records returned by the procedure, as a list of lists, where each item is the list of attributes (the ADO.NET record) of a lst.
        ///              if (returnParameterName == null AND no return infomration is needed) then the whole result is a list of ADO.NET records.
        ///  index == 1: List of change log transaction ids that were associated with this execution, if any.
        ///  Key = -1:   Return Value from the stored procedure, if applicable. 
        /// </returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override object ExecuteProcedure(DBSession s, string name, string returnParameterName,
            IList parameters, bool setSecurityContext = true)
        {
            // A null SQL string is passed so that the debug log skips the statement text. The
            // procedure name is set on the command instead.
            var retValue = ExecuteSQLQuery(s, null, session => {
                var results = new ArrayList();
                using (var command = GetCommand(s))
                {
                    command.CommandText = name;
                    command.CommandType = CommandType.StoredProcedure;
                    // This is a narrower form of the check in SetSecurityContextOnSession. It does
                    // not compare activity ids, so a change of activity alone does not resend
                    // credentials here.
                    if (setSecurityContext && GeneralConfigurationInfo.EnableSecurityCredentials)
                    {
                        if (!(DBConnectionType.Report).Equals(s.Type))
                        {
                            if (GeneralConfigurationInfo.AlwaysSetSecurityContext ||
                                s.Credentials is ComponentCredentials ||
                                s.DBConnection.CredentialsClassName == null)
                            {
                                SessionManager.GetPool(s.Type).SetCredential(s);
                                s.DBConnection.CredentialsClassName = s.Credentials.GetType().Name;
                            }
                        }
                    }

                    if (parameters != null)
                    {
                        foreach (DBParameter parmItem in parameters)
                        {
                            var parmDB = command.CreateParameter();
                            parmDB.ParameterName = parmItem.Name;
                            parmDB.Value = parmItem.Value;
                            // Size is set only when positive. A zero or negative size leaves the
                            // provider to infer the size, which is what plain input values need.
                            if (parmItem.Size > 0)
                            {
                                parmDB.Size = parmItem.Size;
                            }

                            // A parameter whose type matches none of the four branches keeps the
                            // provider's default direction, which is input.
                            if (DBParameterType.In.Equals(parmItem.ParameterType))
                            {
                                parmDB.Direction = ParameterDirection.Input;
                            }
                            else if (DBParameterType.Out.Equals(parmItem.ParameterType))
                            {
                                parmDB.Direction = ParameterDirection.Output;
                            }
                            else if (DBParameterType.InOut.Equals(parmItem.ParameterType))
                            {
                                parmDB.Direction = ParameterDirection.InputOutput;
                            }
                            else if (DBParameterType.Return.Equals(parmItem.ParameterType))
                            {
                                parmDB.Direction = ParameterDirection.ReturnValue;
                            }
                            command.Parameters.Add(parmDB);
                        }
                    }
                    // The reader is fully drained and closed before the output parameters are
                    // read, because ADO.NET fills output and return values only after the reader
                    // has been closed.
                    using (var reader = command.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                // Read result.
                                var record = new object[reader.FieldCount];
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    // Each row is copied into an object array in column order.
                                    // DBNull values are kept as DBNull and not converted to null.
                                    record[i] = reader.GetValue(i);
                                }
                                results.Add(record);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }

                    // Read return data (InOut and Out parameters) command
                    if (parameters != null)
                    {
                        // j advances for every parameter, including inputs, so that it stays
                        // aligned with the command's parameter collection.
                        var j = 0;
                        foreach (DBParameter result in parameters)
                        {
                            if (result.ParameterType == DBParameterType.InOut ||
                                result.ParameterType == DBParameterType.Out ||
                                result.ParameterType == DBParameterType.Return)
                            {
                                // Output values are read back by position: the j-th DBParameter is
                                // matched to the j-th command parameter. This holds only because
                                // every DBParameter is added to the command, in list order, in the
                                // loop above.
                                result.Value = ((IDbDataParameter) command.Parameters[j]).Value;
                            }
                            j++;
                        }
                    }
                }
                // Result rows are returned as object arrays. Output values are not placed in this
                // list; they are written back into the caller's DBParameter objects.
                return results;
            }, setSecurityContext);

            return retValue;
        }

        /// <summary>
        /// Executes an ad hoc query and returns the results of the query.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="queryString">The query, using the hibernate query language, to be executed.</param>
        /// <param name="parms">List of named parameters to be used in the query.</param>
        /// <returns>List of query results.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteQuery(SecurityCredentials credentials, string queryString, IList parms)
        {
            DBSession s = null;
            IList retVal = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retVal = ExecuteQuery(s, queryString, parms);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Executes an ad hoc query and returns the results of the query.
        /// </summary>
        /// <param name="s">The DBSession to be used for executing the query.</param>
        /// <param name="queryString">The query, using the hibernate query language, to be executed.</param>
        /// <param name="parms">List of named parameters to be used in the query.</param>
        /// <returns>List of query results.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteQuery(DBSession s, string queryString, IList parms)
        {
            IList retVal = new ArrayList();
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                IQuery query = session.CreateQuery(queryString);
                // Unlike RetrieveObjects, this follows the session flag only and ignores whether a
                // cache provider was configured.
                query.SetCacheable(s.UseProviderCachingForQueries);
                if (parms != null)
                {
                    foreach (NamedParameter parm in parms)
                    {
                        // Any collection value is bound as a parameter list for an IN clause. A
                        // string is not an ICollection, so it binds as a scalar.
                        if (parm.Value is ICollection)
                        {
                            var c = parm.Value as ICollection;
                            query.SetParameterList(parm.Name, c);
                        }
                        else if (parm.ProviderType == null)
                        {
                            query.SetParameter(parm.Name, parm.Value);
                        }
                        else
                        {
                            query.SetParameter(parm.Name, parm.Value, parm.ProviderType);
                        }
                    }
                }
                retVal = query.List();
                foreach (var o in retVal)
                {
                    SetDBSession(o, s);
                }
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
            return retVal;
        }

        /// <summary>
        /// Executes a named query and returns the results of the query.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="queryName">The name of the query.</param>
        /// <param name="parms">List of named parameters to be used in the query.</param>
        /// <returns>List of query results.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms)
        {
            DBSession s = null;
            IList retVal = null;
            try
            {
                s = DBSession.OpenNew(credentials);
                using (s = s.Connect())
                {
                    retVal = ExecuteNamedQuery(s, queryName, parms);
                }
            }
            finally
            {
                if (s != null)
                {
                    CloseSession(s);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Executes an named query and returns the results of the query.
        /// </summary>
        /// <param name="s">The DBSession to be used for executing the query.</param>
        /// <param name="queryName">The name of the query.</param>
        /// <param name="parms">List of named parameters to be used in the query.</param>
        /// <returns>List of query results.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override IList ExecuteNamedQuery(DBSession s, string queryName, IList parms)
        {
            IList retVal = new ArrayList();
            try
            {
                ISession session = SessionManager.GetSession(s);
                if (session == null)
                {
                    throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
                }
                IQuery query = session.GetNamedQuery(queryName);
				query.SetCacheable(s.UseProviderCachingForQueries);
				
				// Queries containing " fetch " get distinct-root handling because fetch joins
				// repeat the root entity once per joined child row. The match needs the
				// surrounding spaces and is case-sensitive.
				bool fetchOject = query.QueryString.Contains(" fetch ");
				if (fetchOject)
					query.SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity);
				
                if (parms != null)
                {
                    foreach (NamedParameter parm in parms)
                    {
                        if (parm.Value is ICollection)
                        {
                            var c = parm.Value as ICollection;
                            query.SetParameterList(parm.Name, c);
                        }
                        else if (parm.ProviderType == null)
                        {
                            query.SetParameter(parm.Name, parm.Value);
                        }
                        else
                        {
                            query.SetParameter(parm.Name, parm.Value, parm.ProviderType);
                        }
                    }
                }
                retVal = query.List();
                foreach (var o in retVal)
                {
                    SetDBSession(o, s);
                }
            }
            catch (HibernateException e)
            {
                throw new ProviderException(e, DataAccessErrorCode.UnknownProviderError);
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The hash code is logged only as a marker for matching this failure to other log
                // lines for the same session object.
                Log.Error("Session ID: {0}", s.GetHashCode());
                CheckForSecurityException(e);
                throw new DataAccessException(e, DataAccessErrorCode.UnknownDataAccessError);
            }
            return retVal;
        }

        /// <summary>
        /// Generates a unique sequential ID value using the ID Table stored in the database.
        /// </summary>
        /// <param name="session">The DBSession for retrieving the ID</param>
        /// <param name="tableIdentifier">Table to be used for the Identifier.</param>
        /// <returns>Next ID value for the provided table.</returns>
        /// <exception cref="ProviderException">Thrown if an error occurs
        /// trying to update the TI_IdGenerator table for retrieving the ID. </exception>
        public override int GetNextGeneratedId(DBSession session, string tableIdentifier)
        {
            try
            {
                //Hibernates default TableHiLoGenerator uses a persistent table function (in HibernateSchema.sql) with  
                //the following pseudo-concurrency control same as used by the adjacent two function calls...
                //  
                //This is necessary to prevent any two callers from obtaining the same ID value and performing an
                // insert operation requiring the ID value, with one of those calls eventually failing in a database
                // constraint violation
                //
                //The 'update' call sets a write lock (the same as a t-SQL 'insert, update, delete' statement), so that 
                //any other callers will block until this call is completed and the database transaction is committed.  
                var nextIdSQL = GetNextIdentifierQuery;
                // The next id is the stored value plus one, and that value is written back and
                // returned. For example, a stored 41 yields 42, and 42 is stored.
                Int32 nextIdValue = ExecuteSQLQuery(session, nextIdSQL, nhSession => nhSession.CreateSQLQuery(nextIdSQL).SetString("tableName", tableIdentifier).UniqueResult<Int32>()) + 1;
                // The update changes the row only while it still holds the value read, so of two
                // callers that read the same value only the first issues it.
                var updateIdSql = UpdateNextIdentifierQuery + " and NextIdValue = :currentIdValue";
                // The update runs with the security context set, while the preceding select does
                // not. The write lock the update takes lasts until the enclosing transaction ends.
                Int32 rows = ExecuteSQLQuery(session, updateIdSql, nhSession => nhSession.CreateSQLQuery(updateIdSql).SetInt32("nextIdValue", nextIdValue).SetString("tableName", tableIdentifier).SetInt32("currentIdValue", nextIdValue - 1).ExecuteUpdate(), true);
                // Exactly one row must change. An unknown table identifier, or a value another
                // caller changed after it was read, gives 0 rows and is reported as
                // GenerateIdentifierError.
                if (rows != 1)
                {
                    throw new Exception(String.Format("Failed to increment the ID for {0}", tableIdentifier));
                }
                
                if (Log.IsDebugLoggingEnabled)
                {
                    Log.Debug("Generated Id value: " + tableIdentifier + ":" + nextIdValue);
                }
                return nextIdValue;
            }
            catch (Exception e)
            {
                Log.Error(ErrorUtility.GetExceptionReport(e));
                // Every failure, including a missing row or a null NextIdValue, is logged and
                // rethrown as GenerateIdentifierError, with the original exception kept only in
                // the log.
                throw new DataAccessException(DataAccessErrorCode.GenerateIdentifierError, tableIdentifier);
            }
        }
        #endregion

        #region Database Connection and Transaction Management

        /// <summary>
        /// Opens a new session allowing database activities to commence. This opening a session 
        /// using the default DBSessionType.Transactional and ConnectionType.ReadCommitted.
        /// For Transactional data access operations, this DBSessionType and DBSessionValue should
        /// be used, or the default version of OpenSession(credentials) below should be used.
        /// This session will NOT be persisted across calls.  Must call Connect to bind the session 
        /// to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSession(SecurityCredentials credentials)
        {
            return OpenSession(credentials, false, ConnectionType.ReadCommitted);
        }

        /// <summary>
        /// Open a new system session.  This opening a session using DBSessionType.System and
        /// ConnectionType.ReadCommitted.  It will authorize the system
        /// credentials for access to the database.
        /// This session will NOT be persisted across calls.  Must call Connect to bind the session 
        /// to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSystemSession(SecurityCredentials credentials)
        {
            return OpenSystemSession(credentials, ConnectionType.ReadCommitted);
        }

        /// <summary>
        /// Open a new system session.  This opening a session using DBSessionType.System and
        /// a specific connection type.  It will authorize the system credentials for access to the database.
        /// This session will NOT be persisted across calls.  Must call Connect to bind the session 
        /// to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="connectionType">Defines the type of connection that will be created.</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType)
        {
            // Authorisation runs before the session opens, so a failed check never reaches the
            // pool.
            using (TrackIt.Core.Security.Security s = SecurityFactory.GetInstance())
            {
                s.AuthorizeSystemAccess(credentials);
            }
            // After system access is authorised, the session is opened on the Report connection
            // type, not the transactional one.
            return SessionManager.OpenSession(credentials, false, DBConnectionType.Report, connectionType, null, null);
        }

        /// <summary>
        /// Open a new session with a specified oneTime use flag.  Uses the default database
        /// type of DBSessionType.Transactional and ConnectionType.ReadCommitted.  For Transactional
        /// data access operations, this DBSessionType and DBSessionValue should
        /// be used, or the default version of OpenSession(credentials) above should be used.
        /// If oneTimeUse=true, the resulting session is not intended to be persisted across
        /// calls and must be opened, connected, and closed within a single activity. oneTimeUse = true
        /// should be used for short term updates. If oneTimeUse=false, the resulting session will be initially
        /// stored in an opened state (not connected) and can then be retrieved, connected, and closed
        /// across multiple activities. Using the session persisted across calls is generally more efficient
        /// than opening, connecting, disconnecting, and closing a session for each operation.  
        /// This session will NOT be persisted across calls.  Must call Connect to bind the session 
        /// to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="oneTimeUse">Indicates if the session will be used persisted or closed after a single use.</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse)
        {
            return SessionManager.OpenSession(credentials, oneTimeUse, DBConnectionType.Transactional, ConnectionType.ReadCommitted, null/*parent*/, null/*connectionString*/);
        }

        /// <summary>
        /// Open a new session with a specified oneTime use flag. This opens a session using
        /// DBSessionType.Transactional and ConnectionType.ReadCommitted. If oneTimeUse=true, 
        /// the resulting session is not intended to be persisted across calls and must be 
        /// opened, connected, and closed within a single activity. oneTimeUse = true should be 
        /// used for short term updates. If oneTimeUse=false, the resulting session will be 
        /// initially stored in an opened state (not connected) and can then be retrieved, connected, 
        /// and closed across multiple activities. Using the session persisted across calls is 
        /// generally more efficient than opening, connecting, disconnecting, and closing a 
        /// session for each operation.   This session will NOT be persisted across calls. 
        /// Must call Connect to bind the session to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="oneTimeUse">Indicates if the session will be used persisted or closed after a single use.</param>
        /// <param name="connectionString">The connection string to be used for this session (if null, use default)</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString)
        {
            return SessionManager.OpenSession(credentials, oneTimeUse, DBConnectionType.Transactional, ConnectionType.ReadCommitted, null/*parent*/, connectionString);
        }

        /// <summary>
        /// Open a new session with a specified oneTime use flag and connection type.  This opening a session using
        /// DBSessionType.Transactional with a specific isolation level. If oneTimeUse=true, 
        /// the resulting session is not intended to be persisted across calls and must be 
        /// opened, connected, and closed within a single activity. oneTimeUse = true should be 
        /// used for short term updates. If oneTimeUse=false, the resulting session will be 
        /// initially stored in an opened state (not connected) and can then be retrieved, connected, 
        /// and closed across multiple activities. Using the session persisted across calls is 
        /// generally more efficient than opening, connecting, disconnecting, and closing a 
        /// session for each operation.    This session will NOT be persisted across calls. 
        /// Must call Connect to bind the session to a physical connection to the database.
        /// </summary>
        /// <param name="credentials">Contains security credentials for the logged in user.</param>
        /// <param name="oneTimeUse">Indicates if the session will be used persisted or closed after a single use.</param>
        /// <param name="connectionType">Defines the database isolation level to be used in the session.</param>
        /// <returns>A new database session.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse,
            ConnectionType connectionType)
        {
            return SessionManager.OpenSession(credentials, oneTimeUse, DBConnectionType.Transactional, connectionType, null, null);
        }

		/// <summary>
		/// Open a new session with a specified oneTime use flag and connection type.  This opening a session using
		/// DBSessionType.Transactional with a specific isolation level. If oneTimeUse=true, 
		/// the resulting session is not intended to be persisted across calls and must be 
		/// opened, connected, and closed within a single activity. oneTimeUse = true should be 
		/// used for short term updates. If oneTimeUse=false, the resulting session will be 
		/// initially stored in an opened state (not connected) and can then be retrieved, connected, 
		/// and closed across multiple activities. Using the session persisted across calls is 
		/// generally more efficient than opening, connecting, disconnecting, and closing a 
		/// session for each operation.    This session will NOT be persisted across calls. 
		/// Must call Connect to bind the session to a physical connection to the database.
		/// Building Spring: adding the parent parameter so we can join on the parent session
		/// </summary> 
		/// <param name="credentials">Contains security credentials for the logged in user.</param>
		/// <param name="oneTimeUse">Indicates if the session will be used persisted or closed after a single use.</param>
		/// <param name="connectionType">Defines the database isolation level to be used in the session.</param>
		/// <param name="parent">Defines the parent session to join on rather than opening a new connection or transaction</param>
		/// <returns>A new database session.</returns>
		/// <exception cref="DataAccessException">InvalidSessionException error condition must
		/// not be suppressed - DataAccessException is allowable provided the HibernateException,
		/// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
		public override DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse,
            ConnectionType connectionType, DBSession parent)
        {
            return SessionManager.OpenSession(credentials, oneTimeUse, DBConnectionType.Transactional, connectionType, parent, null/*connectionString*/);
        }

        /// <summary>
        /// Closes a session.  Also closes the session stored in the session manager dictionary.
        /// Closing the session must if the session has an open transaction, either the 
        /// EndTransaction() method must be called to commit the current transaction or 
        /// the Flush() method must be called to explicitly persist any uncommitted changes.
        /// Failure to call one of those two methods will cause any open transaction to be
        /// rolled back.
        /// </summary>
        public override void CloseSession(DBSession s)
        {
            // The one-argument close always flushes, so pending changes are written unless the
            // caller uses the overload with performFlush false.
            SessionManager.CloseSession(s, true);
        }

        public override void CloseSession(DBSession s, bool performFlush)
        {
            SessionManager.CloseSession(s, performFlush);
        }

        /// <summary>
        /// Creates a new connection for your data access operations.  
        /// The DBSession.connection property is then set to the newly
        /// connected value for use in all queries, updates, etc.
        /// You must call Disconnect() when you are done using the Connection.
        /// </summary>
        public override void Connect(DBSession s)
        {
            SessionManager.Connect(s);
        }

        /// <summary>
        /// Drops the session's active connection.  Session access 
        /// may still be present via the full session, but no db activity 
        /// may be executed.
        /// </summary>
        /// <param name="s">The DBSession to be used for disconnecting.</param>
        public override void Disconnect(DBSession s)
        {
            SessionManager.Disconnect(s);
        }

        /// <summary>
        /// Returns an instance of ADO.NET IDbConnection using the
        /// provided connection string
        /// </summary>
        public override IDbConnection GetConnection(string connectionString)
        {
            return DBConnectionFactory.GetDBConnection(connectionString);
        }

        /// <summary>
        /// Returns an instance of ADO.NET IDbConnection for the provided NHSession. 
        /// this connection will be enlisted in the current transactions created by the session
        /// so all operations will have transaction support.  Do not call disconnect on
        /// the object returned.
        /// </summary>
        public override IDbConnection GetConnection(DBSession s)
        {
            // Returns null for a null or disconnected session instead of throwing.
            if (s == null || !s.IsConnected)
            {
                return null;
            }
            return SessionManager.GetConnection(s.Type, s.DBConnection.Connection);
        }

        /// <summary>
        /// Returns an instance of ADO.NET IDBDataAdapter for use with 
        /// an opened IDbConnection.
        /// </summary>
        /// <param name="connection">An opened IDbConnection.</param>
        /// <param name="sql">The query statement to be executed.</param>
        public override IDataAdapter GetDataAdapter(IDbConnection connection, string sql)
        {
            return DataAdapterFactory.GetDataAdapter(connection, sql);
        }

        /// <summary>
        /// Retrieves the session for the given key.
        /// The valid key for the session is the one provided for the first session opened.
        /// For example, if the method DBSession OpenSession(credentials) is used to open the
        /// session, then the sesssion key is the needed for this method call. The key value
        /// is assigned in the DBSession constructor.
        /// </summary>
        /// <param name="key">Identifier of the session.</param>
        /// <returns>The session associated with the passed key parameter.</returns>
        public override DBSession GetSession(string key)
        {
            return SessionManager.GetSession(key);
        }

        /// <summary>
        /// Forces the session to be flushed (force a commit of all changes).
        /// </summary>
        public override void Flush(DBSession s)
        {
            SessionManager.Flush(s);
        }

        /// <summary>
        /// Returns an instance of ADO.NET IDbCommand for use on the current connection.
        /// </summary>
        IDbCommand GetCommand(DBSession s, string sql = null)
        {
            var session = SessionManager.GetSession(s);
            if (session == null)
            {
                throw new DBSessionException(TrackIt.Core.DataAccess.DataAccessErrorCode.DBSessionWasClosedError);
            }

            var cmd = GetCommandForConnection(s, session.Connection);
            // When no SQL is given, the caller must set CommandText, as ExecuteProcedure does.
            if (sql != null)
                cmd.CommandText = sql;
			
            cmd.CommandType = CommandType.Text;
            // Raw commands use the session's own timeout, not the NHibernate command_timeout
            // property.
            cmd.CommandTimeout = s.NonProviderCommandTimeout;
            return cmd;
        }

        /// <summary>
        /// Tells if the session is dirty or not.
        /// </summary>
        public override bool IsDirty(DBSession s)
        {
            return SessionManager.IsDirty(s);
        }

        /// <summary>
        /// Show if the object is currently associated with this session.
        /// </summary>
        public override bool DoesSessionContain(DBSession s, object o)
        {
            return SessionManager.DoesSessionContain(s, o);
        }

        /// <summary>
        /// Gets the state of the session (what objects are currently present).
        /// </summary>
        public override ObjectState GetSessionState(DBSession s)
        {
            return SessionManager.GetSessionState(s);
        }

        /// <summary>
        /// Begins a database transaction on the given Session with serialization isolation.
        /// </summary>
        /// <returns>A new database transaction.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBTransaction BeginTransaction(DBSession s)
        {
            return _transactionManager.BeginTransaction(s);

        }

        /// <summary>
        /// Begins a database transaction on the given Session with a specified isolation.
        /// </summary>
        /// <param name="isolationLevel">Defines isolation level for database transactional support.</param>
        /// <returns>A new database transaction.</returns>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel)
        {
            return _transactionManager.BeginTransaction(s, isolationLevel);
        }

        /// <summary>
        /// Commits a transaction, committing all changes since the connection was initiated (or last committed).
        /// If flush was not explicitly called, it is called here to commit the changes to the database.
        /// </summary>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void CommitTransaction(DBTransaction t)
        {
            _transactionManager.CommitTransaction(t);
        }

        /// <summary>
        /// Cancel all updates made to the session since the transaction began. 
        /// Session should be closed after this method is called.
        /// </summary>
        /// <exception cref="DataAccessException">InvalidSessionException error condition must
        /// not be suppressed - DataAccessException is allowable provided the HibernateException,
        /// ProviderException, or DataAccessException contains the InnerException in the chain.</exception>
        public override void RollbackTransaction(DBTransaction t)
        {
            _transactionManager.RollbackTransaction(t);
        }

        /// <summary>
        /// Checks at the SessionManager level that the corresponding DBSession is still open                                                            
        /// </summary>
        public override bool IsSessionOpen(DBSession s)
        {
            return SessionManager.IsSessionOpen(s);
        }

        /// <summary>
        /// Checks at the TransactionManager level that the corresponding DBTransaction is active                                                           
        /// </summary> 
        public override bool IsValidTransaction(DBTransaction t)
        {
            return _transactionManager.IsValidTransaction(t);
        }

        /// <summary>
        /// Checks if the current transaction has been committed at the TransactionManager level
        /// </summary> 
        public override bool WasTransactionCommitted(DBTransaction t)
        {
            return _transactionManager.WasTransactionCommitted(t);
        }

        /// <summary>
        /// Checks if the current transaction has been roleed back at the TransactionManager level
        /// </summary> 
        public override bool WasTransactionRolledBack(DBTransaction t)
        {
            return _transactionManager.WasTransactionRolledBack(t);
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Indicates if a proxy associated with an object is initialized or not.
        /// This is used to determine if a pending query needs to be processed when accessing
        /// the object.
        /// </summary>
        public override bool IsProxyInitialized(object o)
        {
            if (o == null)
            {
                return false;
            }
            // Null counts as not initialised instead of being passed to NHibernate.
            return NHibernateUtil.IsInitialized(o);
        }

        /// <summary>
        /// Removes the class from the cache.
        /// </summary>
        public override void EvictFromProviderCache(Type type)
        {
            SessionManager.EvictFromProviderCache(type);
        }

        /// <summary>
        /// Removes the specific object instance from the cache.
        /// </summary>
        public override void EvictFromProviderCache(Type type, object id)
        {
            SessionManager.EvictFromProviderCache(type, id);
        }

        public override MappedClass GetMappedClass(String className)
        {
            MappedClass mClass = null;
            // Mapped classes are built once per class name and then served from the cache. A name
            // that is not mapped returns null each time and is not cached.
            mClass = (MappedClass) _mappedClasses[className];
            if (mClass == null)
            {
            	Log.Debug("Creating instance of MappedClass for " + className);
                var persisentClass = SessionManager.GetMappedClass(className);
                if (persisentClass == null) return null;
                mClass = new MappedClass();
                mClass.SchemaName = persisentClass.Table.Schema;
                mClass.TableName = persisentClass.Table.Name;
                mClass.ClassName = className;

                var idProperty = persisentClass.IdentifierProperty;
                var mId = new MappedProperty();
                mId.Name = idProperty.Name;
                mId.Type = idProperty.Type.Name;
                mId.IsNullable = idProperty.IsNullable;
                mId.IsInsertable = idProperty.IsInsertable;
                mId.IsUpdatable = idProperty.IsUpdateable;

                int idColumnCount = idProperty.ColumnIterator.Count();
                foreach (NHibernate.Mapping.ISelectable selectable in idProperty.ColumnIterator)
                {
                	NHibernate.Mapping.Column column = (NHibernate.Mapping.Column) selectable;
                	mId.AddColumn(column.Name);
                	// A column length is copied only when the property maps to exactly one column.
                	// A multi-column id leaves Length unset.
                	if (idColumnCount == 1 && column.Length > 0)
                	{
                		mId.Length = column.Length;
                	}
                }
                
                Log.Debug("Setting IdentiferProperty to " + mId);
                mClass.AddMappedProperty(mId);
                mClass.IdentifierProperty = mId;

                foreach (NHibernate.Mapping.Property property in persisentClass.PropertyIterator)
                {
                    var mProperty = new MappedProperty();
                    mProperty.Name = property.Name;
                    int count = property.ColumnIterator.Count();
                	foreach (NHibernate.Mapping.ISelectable selectable in property.ColumnIterator)
                    {
                		NHibernate.Mapping.Column column = (NHibernate.Mapping.Column) selectable;
                		mProperty.AddColumn(column.Name);
	                	if (count == 1 && column.Length > 0)
	                	{
	                		mProperty.Length = column.Length;
	                	}
                    }
                    mProperty.Type = property.Type.Name;
                    mProperty.IsNullable = property.IsNullable;
                    mProperty.IsInsertable = property.IsInsertable;
                    mProperty.IsUpdatable = property.IsUpdateable;
                    mClass.AddMappedProperty(mProperty);
                }

                // Two threads building the same class at once both store it, one at a time.
                lock (_mappedClasses.SyncRoot)
                {
                    _mappedClasses[className] = mClass;
                }
            }

            return mClass;
        }

        public override IList GetDBSessionPoolStatuses()
        {
            IList toReturn = new ArrayList();
            DBSessionPool insertPool = SessionManager.GetPool(DBConnectionType.Transactional);
            DBSessionPool readPool = SessionManager.GetPool(DBConnectionType.Report);
            // The order is fixed: the transactional pool status comes first, then the report pool
            // status.
            toReturn.Add(insertPool.Status());
            toReturn.Add(readPool.Status());
            return toReturn;
        }

		/// <summary>
		/// Returns the equivalent DateTime value as it is stored in the database. (calls ToUniversalTime())
		/// </summary>
		/// <param name="localDateTime">The date time.</param>
		public override DateTime ToStoredDateTime(DateTime localDateTime)
		{
			// No resynchronisation is done here, so the offset measured at start-up or the last
			// synchronised call is reused.
			return ToStoredDateTime(localDateTime, false);//we pass false because we depend on the system's clock correction mechanisms to stay in sync
									//calling SetupTimeConversion will cause network activity and force us to evaluate the local system clock anyway
		}

		/// <summary>
		/// Returns the equivalent DateTime value as it is stored in the database. (calls ToUniversalTime())
		/// </summary>
		/// <param name="localDateTime">The date time.</param>
		/// <param name="synchronizeWithServer">if true, then calls SetupTimeConversion();</param>
		public override DateTime ToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer)
		{
			if (synchronizeWithServer)
			{
				// Starting the session manager registers the pool SetupTimeConversion borrows from.
				_ = SessionManager;
				SetupTimeConversion();
			}
			// The stored value is the local time shifted by the offset measured in
			// SetupTimeConversion, then converted to UTC. For example, if the server clock runs 2
			// seconds (20,000,000 ticks) ahead of this machine, a local 10:00:00 becomes 10:00:02
			// local before the UTC conversion. Before the first synchronisation the offset is
			// still its field default of -1 tick.
			DateTime adjusted = new DateTime(localDateTime.Ticks + _localTimeOffset);
			adjusted = adjusted.ToUniversalTime();
			if (Log.IsDebugLoggingEnabled)
				Log.Debug("Converted " + localDateTime.ToString() + " to " + adjusted.ToString());
			return adjusted;
		}

        public override DateTime ToLocalDateTime(DateTime storedDateTime)
        {
			return ToLocalDateTime(storedDateTime, false);//we pass false because we depend on the system's clock correction mechanisms to stay in sync
			//calling SetupTimeConversion will cause network activity and force us to ecalaute the local system clock anyway
        }

        public override DateTime ToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer)
        {
			if (synchronizeWithServer)
			{
				// Starting the session manager registers the pool SetupTimeConversion borrows from.
				_ = SessionManager;
				SetupTimeConversion();
			}
			// This is the inverse of ToStoredDateTime: the offset is subtracted from the stored
			// ticks before converting to local time. A stored value produced by ToStoredDateTime
			// therefore maps back to the original local time, as long as the offset has not been
			// recomputed in between.
			DateTime adjusted = new DateTime(storedDateTime.Ticks - _localTimeOffset);
			adjusted = adjusted.ToLocalTime();
			if (Log.IsDebugLoggingEnabled)
				Log.Debug("Converted " + storedDateTime.ToString() + " to " + adjusted.ToString());
			return adjusted;
        }

        public override DateTime GetCurrentServerTime(bool localized)
        {
            // The server time is derived from the local clock plus the stored offset, with no
            // database call. A localized result converts that UTC value back to local time.
            DateTime timeToReturn = ToStoredDateTime(DateTime.Now);
            if (localized)
            {
                timeToReturn = timeToReturn.ToLocalTime();  
            }
            return timeToReturn;
        }

        /// <summary>
        /// Make a session ready to record database activity.
        /// If this session has not been associated with an
        /// AutoLogActivity, this method will do nothing except return.
        /// </summary>
        /// <param name="session">A database session.</param>
        public override void BeginAutoLogActivity(DBSession session)
        {
            ValueUtility.AssertNotNullObject("session", session);
            // Report sessions never start audit logging.
            if (DBConnectionType.Report != session.Type)
            {

                // A negative activity transaction id is normalised to 0 before being sent as the
                // in/out parameter.
                if (session.ActivityTransactionId < 0)
                {
                    session.ActivityTransactionId = 0;
                }

                if (Log.IsDebugLoggingEnabled)
                {
                    Log.Debug(String.Format("BeginAutoLogActivity {0}/{1} on: {2} {3}",
                                            session.ActivityId,
                                            session.ActivityTransactionId,
                                            GetConnection(session),
                                            session.AutoLogPrincipalName));
                }

                try
                {
                    // Initialize parameters.
                    DBParameter p1 =
                        new DBParameter(DatabaseDialectHelper.NormalizeStoredProcedureParameter("DbChangeLogTransactionId"), session.ActivityTransactionId,
                                        DBParameterType.InOut);
                    IList parms = new ArrayList();
                    parms.Add(p1);
                    DBParameter p2 =
                        new DBParameter(DatabaseDialectHelper.NormalizeStoredProcedureParameter("ActivitySystemResourceId"), session.ActivityId,
                                        DBParameterType.In);
                    parms.Add(p2);
                    //optional principal name
                    if (ValueUtility.IsNotEmptyOrNullString(session.AutoLogPrincipalName))
                    {
                        parms.Add(new DBParameter(DatabaseDialectHelper.NormalizeStoredProcedureParameter("PrincipalName"), 
                            session.AutoLogPrincipalName, DBParameterType.In));
                    }

                    //execute stored procedure
                    ExecuteProcedure(session,
                                     DataAccessConstants.BeginAutoLogActivityStoredProcedure, null, parms, false);

                    // Process output parameters.
                    session.ActivityTransactionId = Convert.ToInt32(p1.Value);
                } 
                catch ( Exception e )
                {
                    Log.Error(ErrorUtility.GetExceptionReport(e));
                    throw new DataAccessException(e,DataAccessErrorCode.BeginAutoLogActivityError);  
                }
            }
        }
        
        /// <summary>
        /// Make a session stop recording database activity.
        /// If this session has not been associated with an
        /// AutoLogActivity, this method will do nothing except return.
        /// </summary>
        /// <param name="session">A database session.</param>
        public override void EndAutoLogActivity(DBSession session)
        {
            ValueUtility.AssertNotNullObject("session", session);
            // The end call has no Report-session check, unlike BeginAutoLogActivity, so it runs
            // the procedure for every session type.
            if (session.ActivityTransactionId < 0)
            {
                session.ActivityTransactionId = 0;
            }

            if (Log.IsDebugLoggingEnabled)
            {
                Log.Debug(String.Format("EndAutoLogActivity Transaction {0} on: {1}",
                                        session.ActivityTransactionId,
                                        GetConnection(session)));
            }

            try
            {
                // Initialize parameters.
                DBParameter p1 =
                    new DBParameter(DatabaseDialectHelper.NormalizeStoredProcedureParameter("DbChangeLogTransactionId"), session.ActivityTransactionId,
                                    DBParameterType.In);
                
                IList parms = new ArrayList();
                parms.Add(p1);

                //execute stored procedure
                ExecuteProcedure(session,DataAccessConstants.EndAutoLogActivityStoredProcedure, null, parms, false);
            }
            catch ( Exception e )
            {
                // Unlike the begin call, the failure is not logged here before being wrapped.
                throw new DataAccessException(e,DataAccessErrorCode.EndAutoLogActivityError);
            }
        }

        /// <summary>
        /// Configures a system ODBC driver.
        /// </summary>
        /// <param name="driverName">Name of the driver to configure.</param>
        /// <param name="dsnAction">User or System</param>
        /// <param name="attributes">Configuration attributes.</param>
        /// <returns>True if the configuration have been performed otherwise false.</returns>
        public override bool ConfigureDSN(string driverName, DsnAction dsnAction, string attributes)
        {
            // IntPtr.Zero gives the ODBC setup call no parent window, so it runs without showing a
            // dialog.
            return SQLConfigDataSource(IntPtr.Zero, (int)dsnAction, driverName, attributes);
        }

        /// <summary>
        /// Configures the specific TrackIt DSN for the Service.
        /// </summary>
        /// <returns>True if the configuration have been performed otherwise false.</returns>
        public override bool CreateTrackItDSN()
        {
            const string driverName = "SQL Server";
            // The DSN is created as a user DSN for the "SQL Server" driver, using attributes from
            // configuration.
            return ConfigureDSN(driverName, DsnAction.UserDSNADD, GeneralConfigurationInfo.DsnAttributes);
        }

        /// <summary>
        /// Close and unbinds all database correction.
        /// </summary>
        /// <remarks>This method should only be called when the application is shutting down.</remarks>
        public override void CleanupDatabaseConnections()
        {
            // This disposes the shared static session manager, so every instance of this class
            // loses its sessions.
            _sessionManager.Dispose();
        }

		/// <summary>
		/// The first table is replaced by a clone whose DateTime columns are marked Local, and each
		/// row's UTC values are converted while being imported. Only table 0 is converted; other
		/// tables in a multi-table DataSet are left as they are.
		/// </summary>
		private static void ConvertUtcToLocal(DataSet dataSet)
        {
			var t = dataSet.Tables[0];
			var converted = t.Clone();
			List<Int32> dateTimeColumns = new List<Int32>();
			var dateTimeColumnsEnum = from DataColumn column in converted.Columns
							 where column.DataType == typeof(DateTime)
							 select column;
			foreach(var column in dateTimeColumnsEnum)
			{
				column.DateTimeMode = DataSetDateTime.Local;
				dateTimeColumns.Add(column.Ordinal);
			}
            // The new table is added under the same name after the old one is removed, so callers
            // find it by the same table name.
            dataSet.Tables.Remove(t.TableName);
            dataSet.Tables.Add(converted);

			if(t.Rows.Count > 0)
			{
            foreach (DataRow row in t.Rows)
            {
                //convert the datetimes in this row
                foreach (int columnIndex in dateTimeColumns.Where(columnIndex => !(row[columnIndex] is DBNull)))
                {
                    // Values are tagged as UTC before ToLocalTime, because the reader returns them
                    // with Kind Unspecified and would otherwise be treated as local. DBNull cells
                    // are skipped.
                    row[columnIndex] = DateTime.SpecifyKind((DateTime)row[columnIndex], DateTimeKind.Utc).ToLocalTime();
                }
                
                converted.ImportRow(row);
            }
            
            // AcceptChanges leaves the converted rows Unchanged, so the conversion is not seen as
            // edits.
            converted.AcceptChanges();
			}
        }
        #endregion

        #endregion

        #region Non Interface Methods
		void SetupTimeConversion()
		{
			DBConnection dbConnection = null;
			try
			{
				dbConnection = _sessionManager.GetConnection(DBConnectionType.Transactional);
			    IDbConnection conn = _sessionManager.GetConnection(DBConnectionType.Transactional, dbConnection.Connection);

			    using (IDbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = SQLServerUTCSQL;
					cmd.CommandType = CommandType.Text;

					var t = Log.TraceIn("Before ExecuteReader");// the next line is where we appear to wait for the wait handle 
					using (IDataReader rdr = cmd.ExecuteReader())
			        {
						Log.TraceOut(t, "After ExecuteReader");
			            // The uptime is sampled right after the reader returns, so the server time
			            // and this sample describe about the same moment. The error is at most the
			            // time one database round trip takes.
			            _systemUptime = SystemUtility.NumberOfTicksSinceSystemStartup;//this is a best guess at the time that the server time was set (assume as soon as the call finishes processing)
			            									//thus, it is a best guess that syncrhonization will be off by at most one call to the DB (e.g. the time that it takes 
			            									//to reliably exeucte SQL on the Server.)
			            try
			            {
			                if (!rdr.Read())
			                {
			                    // If no row comes back, _initialServerTime keeps its previous
			                    // value. On the first run that is default(DateTime), and the
			                    // offset computed below is based on it.
			                    Log.Error("ERROR: Could not setup ServerTime");
			                }
							else
							{
			                	// The server value is re-tagged as UTC so that the later
			                	// ToLocalTime call treats it as UTC and not as local or
			                	// unspecified time.
			                	_initialServerTime = new DateTime(rdr.GetDateTime(0).Ticks, DateTimeKind.Utc);
			                    Log.Debug("Initial Server Time: " + _initialServerTime.ToString());
			                }
			            }
			            finally
			            {
			                rdr.Close();
			            }
			        }
				}
			}
			finally
			{
				if (dbConnection != null)
				{
				    // The raw connection borrowed from the transactional pool is handed back on
				    // every path, including when the query throws.
				    _sessionManager.ReturnConnection(dbConnection.Type, dbConnection);
				}
			}
			// now get the time on this machine
			var initialAdjusted = new DateTime(_initialServerTime.Ticks, DateTimeKind.Utc);	// since we're about to call toLocalTime on it we havae to make sure we give it the right starting place
	        // Elapsed seconds come from the difference between two uptime tick counts divided by
	        // the clock frequency. For example, 30,000,000 ticks at 10,000,000 per second is 3
	        // seconds. That amount is added to the server time captured when the query returned,
	        // which estimates the server's current time.
	        var elapsedTime = (SystemUtility.NumberOfTicksSinceSystemStartup-_systemUptime)/SystemUtility.SystemClockFrequency;
	        initialAdjusted = initialAdjusted.AddSeconds(elapsedTime);
			initialAdjusted = initialAdjusted.ToLocalTime();
			
			// The offset is estimated server-now minus machine-now, in ticks. A positive value
			// means the server is ahead of this machine. ToStoredDateTime adds this offset and
			// ToLocalDateTime subtracts it.
			_localTimeOffset = initialAdjusted.Ticks - DateTime.Now.Ticks;
			if (Log.IsDebugLoggingEnabled)
				Log.Debug("Local Time Offset: " + _localTimeOffset + " ticks");
			
		}
		#endregion

		#region Member Variables

        private const string SQLServerUTCSQL = "select GETUTCDATE()";
        private const string GetNextIdentifierQuery = "select NextIdValue from TI_IdGenerator where TableName = :tableName";
        private const string UpdateNextIdentifierQuery = "update TI_IdGenerator set NextIdValue = :nextIdValue where TableName = :tableName";
        private const string RetrieveByIdsHQLTemplate = "from {0} c where c.{1} in (:idList)";

        private readonly Hashtable _mappedClasses = new Hashtable();
        private readonly Hashtable _configProperties = new Hashtable();
        private readonly ArrayList _assemblies = new ArrayList();
        private readonly Hashtable _mappings = new Hashtable();

		private long _systemUptime = -1;
		private long _localTimeOffset = -1;
        private Dictionary<Int32, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
        private Object ContextMapLock = new Object();

		private static SessionManager _sessionManager;
		private static readonly Object _sessionManagerInitializationLock;
		private static Boolean _isSessionManagerInitialized;

		private static TransactionManager _transactionManager;

		private DateTime _initialServerTime;
		#endregion

		#region Configuration 

		private Boolean _cachingEnabled;

		private GeneralConfiguration _generalConfiguration;
		private NHibernateConfiguration _nhibernateConfiguration;
		private ConnectionInformationConfiguration _connectionInformationConfiguration;

		#endregion

		static NHibernateDataAccessImpl()
		{
			_sessionManagerInitializationLock = new Object();
		}

		#region Seession manager
		private SessionManager SessionManager
		{
			get
			{
				// Double-checked initialisation: the first access builds the session factory, both
				// pools and the time offset under the lock. Later calls skip the lock once the
				// flag is true.
				if (!_isSessionManagerInitialized)
				{
					lock (_sessionManagerInitializationLock)
					{
						if (!_isSessionManagerInitialized)
						{
							_sessionManager.BuildSessionFactory();

							DBSessionPool pool = DBSessionPoolFactory.GetDBSessionPool(DBConnectionType.Transactional);
				            _sessionManager.AddDBSessionPool(pool);

				            DBSessionPool readPool = DBSessionPoolFactory.GetDBSessionPool(DBConnectionType.Report);
				            _sessionManager.AddDBSessionPool(readPool);
					
				            // The time offset is measured once during lazy start-up. Later
				            // conversions reuse it unless a caller asks for synchronisation.
				            SetupTimeConversion();

							// The flag is set last, so a failure in any step above leaves it false
							// and the next access retries the whole sequence.
							_isSessionManagerInitialized = true;
						}
					}
				}
				return _sessionManager;
			}
		}
		
		private GeneralConfiguration GeneralConfigurationInfo
		{
			get
			{
				// Each configuration section is read once on first use and cached for the lifetime
				// of the instance. A reinit does not refresh these cached sections.
				return _generalConfiguration ?? (_generalConfiguration = DataAccess.ConfigurationManager.General);
			}
		}
		
		private NHibernateConfiguration NHibernateConfigurationInfo
		{
			get
			{
				return _nhibernateConfiguration ?? (_nhibernateConfiguration = DataAccess.ConfigurationManager.NHibernate);
			}
		}
		
		private ConnectionInformationConfiguration ConnectionInformationConfigurationInfo
		{
			get { return _connectionInformationConfiguration ?? (_connectionInformationConfiguration = DataAccess.ConfigurationManager.ConnectionInformationConfiguration); }
		}

		#endregion
		#region Non-message-bound single and multi-argument methods
		// odbc driver setup
		[DllImport("ODBCCP32.dll")]
		private static extern bool SQLConfigDataSource(IntPtr parent, int action, string driverName, string attributes);

		#endregion

		#region Utility Methods

		private IDbCommand GetCommandForConnection(DBSession session, IDbConnection connection)
		{
			var cmd = connection.CreateCommand();
			// The command is enlisted in the session's current transaction, if there is one, so
			// that raw ADO.NET work commits or rolls back with the session.
			var xtn = _transactionManager.GetTransaction(session.CurrentTransaction);
			if (xtn != null)
			{
				xtn.Enlist((System.Data.Common.DbCommand)cmd);
			}
			return cmd;
		}

        /// <summary>
        /// Must be called only in system->DB deterministic-host interactions.
        /// </summary>
        /// <param name="s">DBSession</param>
        void SetSecurityContextOnSession(DBSession s) {
			if (GeneralConfigurationInfo.EnableSecurityCredentials)
			{
				// Report connections never get a security context.
				if (!DBConnectionType.Report.Equals(s.Type))
				{
					// Credentials are re-sent when forced by configuration, for component
					// credentials, the first time a connection is used, or when the session's
					// activity id or activity transaction id differs from what the connection last
					// recorded. Otherwise the connection's existing context is reused.
					if (GeneralConfigurationInfo.AlwaysSetSecurityContext ||
					    s.Credentials is ComponentCredentials ||
					    s.DBConnection.CredentialsClassName == null || // the first time we ever set credentials
					    s.ActivityId != s.DBConnection.ActivityId || // the session has been modified for a new activity id
					    s.ActivityTransactionId != s.DBConnection.ActivityTransactionId) // the session has been modified for a user action
					{
					    SessionManager.GetPool(s.Type).SetCredential(s);
						// Recording the credentials class name marks the connection as
						// initialised. From then on the null check above no longer forces a
						// resend.
						s.DBConnection.CredentialsClassName = s.Credentials.GetType().Name;
					}
				}
			}
        }
		
        /// <summary>
        /// Sets up the session containing the object so lazy operations can be performed.
        /// </summary>
        private void SetDBSession(object o, DBSession session)
        {
            var dbSessionField = GetDBSessionFieldInfo(o);
            if (dbSessionField != null)
            {
                dbSessionField.SetValue(o, session);
            }
        }

        private FieldInfo GetDBSessionFieldInfo(object o)
        {
            FieldInfo dbSessionField = null;
            // Only the two lazy base types get a session reference. For any other object this is a
            // no-op.
            if (o is LazyPersistentObject)
            {
                // GetField without FlattenHierarchy on a subclass type does not find a private
                // field declared on the base class, and then returns null.
                dbSessionField = o.GetType().GetField("_session",
                    BindingFlags.NonPublic | BindingFlags.Instance);
            }
            else if (o is LockableLazyPersistentObject)
            {
                dbSessionField = o.GetType().GetField("_session",
                    BindingFlags.NonPublic | BindingFlags.Instance);
            }
            return dbSessionField;
        }

        /// <summary>
        /// This is used only to enrich error messages, so any failure to read the id yields 0
        /// instead of masking the original exception.
        /// </summary>
        private int GetIdValue(object o)
        {
            int idValue = 0;
            try
            {
                FieldInfo dbSessionField = o.GetType().GetField("_id",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                if (dbSessionField != null)
                {
                    idValue = Convert.ToInt32(dbSessionField.GetValue(o));
                }
            }
            catch (Exception)
            {
            }
            return idValue;
        }

        private static void CheckForSecurityException(Exception e)
        {
            SecurityExceptionType ret = SecurityExceptionHelper.Instance().GetExceptionType(e);
            // The inner exception is checked only when the outer one is not recognised, and only
            // one level deep.
            if (SecurityExceptionType.NoException.Equals(ret) && e.InnerException != null)
            {
                ret = SecurityExceptionHelper.Instance().GetExceptionType(e.InnerException);
            }
            // An exception that is not a security exception returns normally, and the caller then
            // wraps it as a general data access error.
            if (SecurityExceptionType.NoException.Equals(ret))
            {
                return;
            }
            if (SecurityExceptionType.CreateException.Equals(ret))
            {
                throw new CreateSecurityException(e, DataAccessErrorCode.CreateSecurityError);
            }
            if (SecurityExceptionType.UpdateException.Equals(ret))
            {
                throw new UpdateSecurityException(e, DataAccessErrorCode.UpdateSecurityError);
            }
            if (SecurityExceptionType.DeleteException.Equals(ret))
            {
                throw new DeleteSecurityException(e, DataAccessErrorCode.DeleteSecurityError);
            }
        }

        private static NHibernate.Criterion.ICriterion ConvertParameter(FilterParameter parm)
        {
            NHibernate.Criterion.ICriterion iParameter = null;
            switch (parm.Type)
            {
                case ParameterType.AllEqual:
                    {
                        AllEqualParameter aep = parm as AllEqualParameter;
                        // Each converter casts with 'as', so a parameter whose Type does not match
                        // its class yields a null reference here.
                        iParameter = NHibernate.Criterion.Restrictions.AllEq(aep.Values);
                        break;
                    }
                case ParameterType.And:
                    {
                        AndParameter and = parm as AndParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.And(ConvertParameter(and.Parameter1),
                            ConvertParameter(and.Parameter2));
                        break;
                    }
                case ParameterType.Between:
                    {
                        BetweenParameter bp = parm as BetweenParameter;
                        iParameter = NHibernate.Criterion.Restrictions.Between(bp.PropertyName, bp.LowValue, bp.HighValue);
                        break;
                    }
                case ParameterType.Equal:
                    {
                        EqualParameter eqp = parm as EqualParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Eq(eqp.PropertyName, eqp.Value);
                        break;
                    }
                case ParameterType.EqualProperty:
                    {
                        EqualPropertyParameter eqpp = parm as EqualPropertyParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.EqProperty(eqpp.PropertyName, eqpp.OtherPropertyName);
                        break;
                    }
                case ParameterType.GreaterThanEqual:
                    {
                        GreaterThanEqualParameter gtep = parm as GreaterThanEqualParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Ge(gtep.PropertyName, gtep.Value);
                        break;
                    }
                case ParameterType.GreaterThan:
                    {
                        GreaterThanParameter gtp = parm as GreaterThanParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Gt(gtp.PropertyName, gtp.Value);
                        break;
                    }
                case ParameterType.In:
                    {
                        InParameter inp = parm as InParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.In(inp.PropertyName, inp.Values);
                        break;
                    }
                case ParameterType.InsensitiveLike:
                    {
                        InsensitiveLikeParameter ilp = parm as InsensitiveLikeParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.InsensitiveLike(ilp.PropertyName, ilp.Value);
                        break;
                    }
                case ParameterType.IsNotNull:
                    {
                        iParameter = NHibernate.Criterion.Restrictions.IsNotNull(parm.PropertyName);
                        break;
                    }
                case ParameterType.IsNull:
                    {
                        iParameter = NHibernate.Criterion.Restrictions.IsNull(parm.PropertyName);
                        break;
                    }
                case ParameterType.LessThanEqual:
                    {
                        LessThanEqualParameter lep = parm as LessThanEqualParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Le(lep.PropertyName, lep.Value);
                        break;
                    }
                case ParameterType.LessThanEqualProperty:
                    {
                        LessThanEqualPropertyParameter lep = parm as LessThanEqualPropertyParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.LeProperty(lep.PropertyName, lep.OtherPropertyName);
                        break;
                    }
                case ParameterType.Like:
                    {
                        LikeParameter ilp = parm as LikeParameter;
                        iParameter = NHibernate.Criterion.Restrictions.Like(ilp.PropertyName, ilp.Value);
                        break;
                    }
                case ParameterType.LessThan:
                    {
                        LessThanParameter ltp = parm as LessThanParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Lt(ltp.PropertyName, ltp.Value);
                        break;
                    }
                case ParameterType.LessThanProperty:
                    {
                        LessThanPropertyParameter ltp = parm as LessThanPropertyParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.LtProperty(ltp.PropertyName, ltp.OtherPropertyName);
                        break;
                    }
                case ParameterType.Not:
                    {
                        NotParameter np = parm as NotParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Not(ConvertParameter(np.Parameter));
                        break;
                    }
                case ParameterType.Or:
                    {
                        OrParameter op = parm as OrParameter;
                        iParameter =
                            NHibernate.Criterion.Restrictions.Or(ConvertParameter(op.Parameter1),
                            ConvertParameter(op.Parameter2));
                        break;
                    }
                case ParameterType.Sql:
                    {
                        TrackIt.Utility.Filter.SqlParameter sp = parm as TrackIt.Utility.Filter.SqlParameter;
                        // The raw SQL fragment is inserted into the WHERE clause as given.
                        iParameter =
                            NHibernate.Criterion.Expression.Sql(sp.Sql);
                        break;
                    }
                // An empty Conjunction matches every row and an empty Disjunction matches no row.
                case ParameterType.Conjunction:
                    {
                        iParameter = NHibernate.Criterion.Restrictions.Conjunction();
                        foreach (FilterParameter iParm in parm.Parameters)
                        {
                            ((NHibernate.Criterion.Junction) iParameter).Add(ConvertParameter(
                                iParm));
                        }
                        break;
                    }
                case ParameterType.Disjunction:
                    {
                        iParameter = NHibernate.Criterion.Restrictions.Disjunction();
                        foreach (FilterParameter iParm in parm.Parameters)
                        {
                            ((NHibernate.Criterion.Junction) iParameter).Add(ConvertParameter(
                                iParm));
                        }
                        break;
                    }
                default:
                    {
                        // An unknown parameter type aborts the query instead of being ignored.
                        throw new DataAccessException(DataAccessErrorCode.InvalidParameterTypeForFilterParameter);
                    }
            }

            return iParameter;
        }

        /// <summary>
        /// This method is used to read the configuration parameter set by the hosts AppConfig and 
        /// apply them to the session factory for configuration the NH session factory, used to reduce 
        /// static dependencies and make the NH datamanager more compatible with inheritance across implementations.
        /// </summary>
        /// <returns></returns>
        private NHibernate.Cfg.Configuration GetCurrentConfiguration()
        {
            var config = new NHibernate.Cfg.Configuration();
            // Configuration properties are applied before mappings are added.
            foreach (string key in _configProperties.Keys)
            {
                config.SetProperty(key, (string)_configProperties[key]);
            }

            foreach (string assemblyName in _assemblies)
            {
                config.AddAssembly(assemblyName);
            }

            foreach (string fileName in _mappings.Keys)
            {
            	// Each mapping resource is loaded from its named assembly through Assembly.Load,
            	// which fails if that assembly cannot be resolved.
            	config.AddResource(fileName, Assembly.Load((string) _mappings[fileName]));
            }
            return config;
        }

		#endregion

        /// <summary>
		/// Gets the current <see cref="CreationStrategyType"/>.
		/// </summary>
		public InstanceCreationStrategyType CreationStrategyType
		{
			get { return _creationStrategyType; }
			internal set { _creationStrategyType = value; }
		}


		#region IServiceBaseOperations Members (policy)

		public override void OnReinit(Object initData)
		{
			Log.InfoForce(DataAccess.ServiceLoggingCategory, "Reinitializing DataAccess Service...");
			
			// Clearing the flag is what lets OnInit run again; OnInit returns at once while it is
			// true.
			_isInitialized = false;
			
			OnInit(initData);
		}

		private Boolean _isInitialized;
		private InstanceCreationStrategyType _creationStrategyType;

	    #region Empty

		public override void OnInit(Object initData)
		{
            // Repeated initialisation is a no-op until OnReinit clears the flag.
            if (_isInitialized) return;

			var stopWatch = Log.TraceIn();

            Log.Info(DataAccess.ServiceLoggingCategory, "Initializing Data Access");

			try
			{
			    const string nhibernateSection = "NHibernate";
				// GetSubsection is expected to return the NHibernate section. Its Mapping
				// subsection is optional, and a missing one means no extra mappings.
				var cfg = DataAccess.Configuration.GetSubsection(nhibernateSection);
				var loggingConfiguration = NHibernateConfigurationInfo.LoggingConfiguration;
				// NHibernate's logging is configured from the first child element of the
				// configured XML, when present.
				if (loggingConfiguration != null)
					log4net.Config.XmlConfigurator.Configure((System.Xml.XmlElement)loggingConfiguration.FirstChild);

				// The property table is cleared on every init, because SetConfigProperty uses
				// Hashtable.Add and would throw on a repeated key during reinitialisation.
				_configProperties.Clear();
				SetConfigProperty("connection.provider", NHibernateConfigurationInfo.ConnectionProvider);
				SetConfigProperty("dialect", NHibernateConfigurationInfo.Dialect);
				SetConfigProperty("connection.driver_class", NHibernateConfigurationInfo.DriverClass);
				// SetConfigProperty masks this key in the debug log, so the connection string is
				// never written out.
				SetConfigProperty("connection.connection_string", ConnectionInformationConfigurationInfo.Default.ConnectionString);
				SetConfigProperty("use_outer_join", "false");
				SetConfigProperty("show_sql", NHibernateConfigurationInfo.ShowSQL.ToString().ToLower());
				// HQL literals true and false are replaced by 1 and 0 in generated SQL.
				SetConfigProperty("query.substitutions", "true 1, false 0");
				SetConfigProperty("command_timeout", GeneralConfigurationInfo.DefaultCommandTimeout.ToString());
                SetConfigProperty("use_proxy_validator", NHibernateConfigurationInfo.UseProxyValidator.ToString());
                SetConfigProperty("generate_statistics", NHibernateConfigurationInfo.GenerateStatistics.ToString());
				
				// A cache provider switches on the query cache. _cachingEnabled is not reset when
				// a later reinit has no provider.
				if (NHibernateConfigurationInfo.CacheProvider != null)
				{
					_cachingEnabled = true;
					SetConfigProperty("cache.provider_class", NHibernateConfigurationInfo.CacheProvider);
					SetConfigProperty("relativeExpiration", NHibernateConfigurationInfo.CacheExpiration.ToString());
					
					SetConfigProperty("cache.use_query_cache", "true");
				}

				_assemblies.Clear();
				// The assemblies setting is a comma-separated list, with each name added for
				// mapping discovery.
				var webAssemblies = GeneralConfigurationInfo.Assemblies.Split(',');
				foreach (var entry in webAssemblies)
				{
					// Empty entries left by stray or trailing commas are ignored.
					if (!String.IsNullOrEmpty(entry))
					{
						AddAssembly(entry);
					}
				}

				_mappings.Clear();
				const String mappingSection = "Mapping";
				var mappingCfg = cfg.GetSubsection(mappingSection);
				if (mappingCfg != null)
				{
					var mappingList = (TrackIt.Core.Configuration.ListConfigurationParameter)mappingCfg.GetParameter("mappings");
					foreach (string entry in mappingList.Value)
					{
						var entrys = entry.Split(',');
						// Mapping entries must be "resource,assembly". Entries with any other
						// number of commas are skipped without a message.
						if (entrys.Length == 2)
						{
							AddMapping(entrys[0], entrys[1]);
						}
					}
				}
				
			    // Properties, assemblies and mappings are collected first and only then turned
			    // into an NHibernate configuration, so everything must be registered before this
			    // line.
			    var config = GetCurrentConfiguration();

                _sessionManager = SessionManager.Instance();
				_sessionManager.SetConfiguration(config);
				// Resetting the flag makes the next SessionManager access rebuild the factory and
				// pools against the new configuration.
				_isSessionManagerInitialized = false;

				_transactionManager = TransactionManager.Instance(_sessionManager);
				DBSession.Implementation = this;
			}
			catch (Exception e)
			{
				Log.Fatal(ErrorUtility.GetExceptionReport(e));
				throw new FrameworkException(e, DataAccessErrorCode.InitializationError);
			}

			Log.TraceOut(stopWatch);
			
			// The flag is set only after a successful init, so a failed init can be retried.
			_isInitialized = true;
		}

		public override void OnRegister()
		{
			return;
		}

		public override void OnDispose()
		{
			return;
		}

		public override void OnRelease()
		{
			return;
		}
		#endregion
		#region Distributed implementations

		public override AbstractDataAccessObserver Observer { get; set; }
		
		#endregion
		
		#region Non-Distribution Specific
		
		// these are just available for interface compatability.
		[DebuggerNonUserCodeAttribute]
		public override string Host
		{
			get { return "N/A"; }
			set {}
		}

		[DebuggerNonUserCodeAttribute]
		public override int Port
		{
			get { return -1; }
			set {}
		}
		
		#region Clientuser credentials context
		
		/// <summary>
		/// Retrieves the clients credentials from the current calling thread context
		/// </summary>
		/// <exception cref="CredentialsNotInContextException">if no credentials were available, a CredentailsNotInContextException will be thrown</exception>
		[DebuggerNonUserCodeAttribute]
		internal SecurityCredentials GetClientCredentialsFromContext()
		{
			lock (ContextMapLock) 
			{
				var thrId = SystemUtility.CurrentThreadId;
				// Credentials are keyed by thread id, so a pooled thread sees whatever credentials
				// were last stored for that id until they are removed.
				if (ThreadingContextMap.ContainsKey(thrId)) {
							return ThreadingContextMap[thrId];
				}
				else {
					// A thread with no stored credentials gets an exception, not null.
					throw new CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
				}
			}
		}
		
		/// <summary>
		/// Sets the client credentials in the current calling thread contextb
		/// </summary>
		/// <param name="credentials">the credentials to be stored in the context.</param>
		[DebuggerNonUserCodeAttribute]
		internal void SetClientCredentialsInContext(SecurityCredentials credentials) {
			lock (ContextMapLock)
			{
				var thrId = SystemUtility.CurrentThreadId;
				// Removing before setting is not needed for the indexer, which overwrites; the net
				// effect is that one credentials entry is kept per thread id.
				if (ThreadingContextMap.ContainsKey(thrId)) {
					ThreadingContextMap.Remove(thrId);
				}
				ThreadingContextMap[thrId] = credentials;
			}
		}
		
		/// <summary>
		/// Removes the credentials from the current thread context.
		/// </summary>
		[DebuggerNonUserCodeAttribute]
		internal void RemoveClientCredentialsFromContext() 
		{
			lock (ContextMapLock) 
			{
				var thrId = SystemUtility.CurrentThreadId;
				if (ThreadingContextMap.ContainsKey(thrId))
					ThreadingContextMap.Remove(thrId);
			}
		}
		
		#endregion Clientuser credentials context

        /// <summary>
        /// Gets the error monitoring and instance information used for load balancing,
        /// service monitoring, and configuration.
        /// </summary>
        /// <returns></returns>
        public override InstanceInformation GetInstanceInformation()
        {
            return null;
        }

        public override void Dispose()
        {
        }

	    #endregion
		#endregion
	}
}
