using System;
using System.Data;
using System.Collections;
using System.Reflection;

using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.Security;

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
	/// <summary>
	///  This class encapsulates the Transaction Manager used in the NHibernate Data Access Layer Implementation.
	///  It provides methods for transaction creation, retrieval, commit, and rollback.
	/// </summary>
	public class TransactionManager
	{
        /// <summary>
        /// Provides a reference to the singleton instance of TransactionManager.
        /// </summary>
		private static TransactionManager _instance = null;
        private static object _instanceLock = new object();

        /// <summary>
        /// Provides a reference to the SessionManager.
        /// </summary>
		private SessionManager _sessionManager = null;

        /// <summary>
        /// Provides a reference to a hashtable containing all of the transactions being managed.
        /// </summary>
		private Hashtable _transactions = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Transaction List
        /// </summary>
        private ArrayList _transactionWrappers = ArrayList.Synchronized(new ArrayList());

        private object _transactionsManagementLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionManager"/> class.
        /// Only called from the Instance method.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
		private TransactionManager(SessionManager sessionManager)
		{
			_sessionManager = sessionManager;
		}

        /// <summary>
        /// Provides a reference to the singleton instance of TransactionManager. If the instance has not yet been
        /// initialized, it calls the private constructor of this class to do so.
        /// </summary>
        /// <param name="sessionManager"></param>
        /// <returns>A reference to the singleton instance of TransactionManager.</returns>
        public static TransactionManager Instance(SessionManager sessionManager)
        {
            // Double-checked lock: only the first caller's sessionManager is used, and later
            // arguments are ignored.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new TransactionManager(sessionManager);
                    }
                }
            }

            return _instance;
        }

		/// <summary>
		/// Gets the transaction from the transactions hashtable using the transaction handle as the key.
		/// The transaction is of the NHibernateDataAccessLayerImpl type ITransaction.
		/// </summary>
		/// <param name="t">The transaction to retrieve.</param>
		/// <returns>A reference to the NHibernateDataAccessLayerImpl ITransaction corresponding to the
		/// transaction handle, or null if no ITransaction exists for the provided transaction handle.</returns>
		public NHibernate.ITransaction GetTransaction(DBTransaction t)
		{
			NHibernate.ITransaction IT = null;
            if (t != null)
            {
                lock (_transactionsManagementLock)
                {
                    IT = _transactions[t.TransactionObject] as NHibernate.ITransaction;
                }
            }

			return IT;
		}

		/// <summary>
		/// Starts a transaction of the NHibernateDataAccessLayerImpl type ITransaction. Returns a handle to
		/// this transaction (.NETTransaction object). The handle is stored in the transactions hashtable
        /// for future retrieval using the handle as the key.
		/// </summary>
		/// <returns>A handle to the NHibernate transaction.</returns>
        public DBTransaction BeginTransaction(DBSession s)
        {
            return BeginTransaction(s, IsolationLevel.Unspecified);
        }

		/// <summary>
		/// Starts a transaction of the NHibernateDataAccessLayerImpl ITransaction type with a specified isolation
		/// level. Returns a handle to this transaction. The handle is a .NET Transaction object. The
        /// transaction handle is stored in the transactions hashtable for future retrieval using the handle as the key.
        /// </summary>
		/// <param name="isolationLevel">An enumeration representing the isolation level that this associated transaction
        /// must use. Please ensure that the transaction's behaviour is most similar to the chosen isolation level.</param>
		/// <returns>A reference to the NHibernate ITransaction.</returns>
        /// <exception cref="da:InvalidSessionStateException">Raised if the desired session has not been properly initialized.</exception>
        public DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel)
		{
            DBTransaction TI;

            // Checks run in this order, so a null session is reported before any transaction or
            // connection state is read.
            if (s == null)
            {
                throw new InvalidSessionStateException(DataAccessErrorCode.NullSessionError);
            }
            else if (s.CurrentTransaction != null)
            {
                throw new InvalidSessionStateException(DataAccessErrorCode.TransactionInProgressError);
            }
            else if (!s.IsConnected)
            {
                throw new InvalidSessionStateException(DataAccessErrorCode.SessionDisconnectedError);
            }

            try
            {
                lock (_transactionsManagementLock)
                {
                    // The whole begin sequence runs under the management lock, so no other thread
                    // can see the handle before the session points at it.
                    NHibernate.ISession dataSession = _sessionManager.GetSession(s);
                    NHibernate.ITransaction ntransaction = dataSession.BeginTransaction(isolationLevel);
                    // The NHibernate transaction's hash code serves as the handle and key; if two
                    // live transactions share a hash code, Hashtable.Add throws and the begin
                    // fails as BeginTransactionError.
                    int currTransactionHandle = ntransaction.GetHashCode();
                    _transactions.Add(currTransactionHandle, ntransaction);
                    TI = new DBTransaction(currTransactionHandle, s);
                    // The session's current transaction is set only after the handle is stored, so
                    // a failure here leaves the session free to begin again.
                    s.CurrentTransaction = TI;
                }
            }
            catch (Exception e)
            {
                throw new InvalidSessionException(e, DataAccessErrorCode.BeginTransactionError);
            }

            return TI;
		}

		/// <summary>
		/// Commits the NHibernate transaction using the handle provided to retrieve a reference to the actual
		/// object.
		/// </summary>
		/// <param name="t">The handle corresponding to the required transaction.</param>
		public void CommitTransaction(DBTransaction t)
		{
			NHibernate.ITransaction nt = null;
			try
			{
                lock (_transactionsManagementLock)
                {
                    // A handle that is unknown or already removed gives a null here, and Commit
                    // then throws, which surfaces as CommitTransactionError.
                    nt = (NHibernate.ITransaction)_transactions[t.TransactionObject];
                    nt.Commit();
                    // The entry is removed only after a successful commit, which the handle
                    // keeps; if Commit throws, the transaction stays in the table and the session
                    // keeps it as current.
                    t.WasCommitted = true;
                    _transactions.Remove(t.TransactionObject);
                    if (t.DBSession != null)
                    {
                        t.DBSession.CurrentTransaction = null;
                    }
                }
			}
            catch (NHibernate.StaleObjectStateException e)
            {
                throw new StaleObjectException(e, DataAccessErrorCode.StaleObjectError);
            }
			catch (Exception e)
            {
                // Only the inner exception is checked for a permission failure; any other kind, or
                // none, ends as CommitTransactionError.
                if (e.InnerException != null)
                {
                    SecurityExceptionType sType = SecurityExceptionHelper.Instance().GetExceptionType(e.InnerException);
                    if (SecurityExceptionType.CreateAccess.Equals(sType))
                    {
                        throw new CreateSecurityException(e, DataAccessErrorCode.CreateSecurityError);
                    }
                    else if (SecurityExceptionType.DeleteAccess.Equals(sType))
                    {
                        throw new DeleteSecurityException(e, DataAccessErrorCode.DeleteSecurityError);
                    }
                    else if (SecurityExceptionType.UpdateAccess.Equals(sType))
                    {
                        throw new UpdateSecurityException(e, DataAccessErrorCode.UpdateSecurityError);
                    }
                }
                throw new InvalidTransactionException(e, DataAccessErrorCode.CommitTransactionError);
			}
		}

		/// <summary>
		/// Rolls back the NHibernate transaction using the handle provided to retrieve a reference to the
		/// actual object.
		/// </summary>
		/// <param name="t">The handle corresponding to the required transaction.</param>
		public void RollbackTransaction(DBTransaction t)
		{
			try
			{
                // The session is detached before the rollback is tried, so it can begin a new
                // transaction even if the rollback throws.
                if (t.DBSession != null)
                {
                    t.DBSession.CurrentTransaction = null;
                }

                lock (_transactionsManagementLock)
                {
                    // Rolling back an unknown or already removed handle does nothing and raises no
                    // error.
                    if (_transactions.Contains(t.TransactionObject))
                    {
                        NHibernate.ITransaction nt = (NHibernate.ITransaction)_transactions[t.TransactionObject];

                        // If the underlying connection has already been closed, the transaction
                        // is disposed instead of being rolled back.
                        bool transactionHasBeenDisposed = false;
                        NHibernate.Transaction.AdoTransaction tr = nt as NHibernate.Transaction.AdoTransaction;
                        if (tr != null)
                        {
                            // The private field "trans" is read by reflection; if the field is
                            // absent, trFi is null and a normal rollback is tried.
                            FieldInfo trFi = tr.GetType().GetField("trans", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (trFi != null)
                            {
                                IDbTransaction trans = trFi.GetValue(tr) as IDbTransaction;
                                // A transaction whose connection is null is disposed instead,
                                // because a rollback would need the connection.
                                if (trans != null && trans.Connection == null)
                                {
                                    tr.Dispose();
                                    transactionHasBeenDisposed = true;
                                }
                            }
                        }

                        // The entry is removed even when the rollback throws; the handle keeps a
                        // successful rollback.
                        try
                        {
                            if (!transactionHasBeenDisposed)
                            {
                                nt.Rollback();
                            }
                            t.WasRolledBack = true;
                        }
                        finally
                        {
                            _transactions.Remove(t.TransactionObject);
                        }
                    }
                }
			}
			catch (Exception e)
			{
                throw new InvalidTransactionException(e, DataAccessErrorCode.RollbackTransactionError);
			}
		}

		/// <summary>
		/// Determines whether the DBTransaction provided is currently valid, or still exists.
		/// </summary>
		/// <param name="t">The handle corresponding to the transaction being tested.</param>
		/// <returns>Returns true if the DBTransaction is valid, or false if it is not.</returns>
		public bool IsValidTransaction(DBTransaction t)
		{
			bool validTransaction = false;
            try
            {
                lock (_transactionsManagementLock)
                {
                    // The handle is only looked up here, so a null t ends up as
                    // InvalidTransactionError.
                    NHibernate.ITransaction trans = (NHibernate.ITransaction)_transactions[t.TransactionObject];
                    validTransaction = !(trans == null);
                }
            }
            catch (Exception e)
            {
                throw new InvalidTransactionException(e, DataAccessErrorCode.InvalidTransactionError);
            }

            return validTransaction;
		}

		/// <summary>
		/// Queries an NHibernate Transaction to determine whether it has been committed. This function uses the
		/// WasCommitted property of the NHibernate.ITransaction class to perform this check.
		/// </summary>
		/// <param name="t">The DBTransaction to be tested for having been committed.</param>
		/// <returns>Returns true if the transaction has been committed (by performing successful commit on
		/// the underlying NHibernate ITransaction object, or false if it has not.</returns>
		public bool WasTransactionCommitted(DBTransaction t)
		{
			bool committed = false;
            try
            {
                lock (_transactionsManagementLock)
                {
                    // A commit through this class removes the entry, so the handle answers for it.
                    NHibernate.ITransaction trans = _transactions[t.TransactionObject] as NHibernate.ITransaction;
                    committed = t.WasCommitted || ((trans != null) && trans.WasCommitted);
                }
            }
            catch (Exception e)
            {
                throw new InvalidTransactionException(e, DataAccessErrorCode.InvalidTransactionError);
            }

            return committed;
		}

		/// <summary>
		/// Queries an NHibernate Transaction to determine whether it has been rolled back. This function uses the
		/// WasRolledBack property of the NHibernate.ITransaction class to perform this check.
		/// </summary>
		/// <param name="t">The DBTransaction to be tested for having been rolled back.</param>
		/// <returns>Returns true if the transaction has been rolled back (by performing successful rollback on
		/// the underlying NHibernate ITransaction object, or false if it has not.</returns>
		public bool WasTransactionRolledBack(DBTransaction t)
		{
			NHibernate.ITransaction nt = null;
            bool rolledback = false;
            try
            {
                lock (_transactionsManagementLock)
                {
                    // RollbackTransaction removes the entry, so the handle answers for it.
                    nt = _transactions[t.TransactionObject] as NHibernate.ITransaction;
                    rolledback = t.WasRolledBack || ((nt != null) && nt.WasRolledBack);
                }
            }
            catch (Exception e)
            {
                throw new InvalidTransactionException(e, DataAccessErrorCode.InvalidTransactionError);
            }

            return rolledback;
		}

        /// <summary>
        /// Disposes of the transaction, causing the underlying System.Data.IDbTransaction to be closed.
        /// </summary>
        /// <param name="dbTransaction">The transaction to be disposed of. This causes the transaction and
        /// its underlying IDbTransaction connection to be closed.</param>
        /// <exception cref="da:InvalidTransactionException">Raised if the transaction cannot be closed successfully.</exception>
        internal void DisposeTransaction(DBTransaction dbTransaction)
        {
            try
            {
                lock (_transactionsManagementLock)
                {
                    // An unknown handle gives a null here and is only removed from the table; the
                    // session's CurrentTransaction is left as it is.
                    NHibernate.ITransaction nt = (NHibernate.ITransaction)_transactions[dbTransaction.TransactionObject];

                    NHibernate.Transaction.AdoTransaction tr = nt as NHibernate.Transaction.AdoTransaction;
                    if (tr != null)
                    {
                        tr.Dispose();
                    }

                    _transactions.Remove(dbTransaction.TransactionObject);
                }
            }
            catch (Exception e)
            {
                throw new InvalidTransactionException(e, DataAccessErrorCode.UnknownProviderError);
            }
        }
	}
}
