namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A handle to an NHibernate transaction, kept by TransactionManager under TransactionObject.
    /// </summary>
    public class DBTransaction
    {
        private readonly int _transactionObject;
        private readonly DBSession _session;

        public DBTransaction(int transactionObject, DBSession session)
        {
            _transactionObject = transactionObject;
            _session = session;
        }

        /// <summary>The key of the NHibernate transaction (its hash code).</summary>
        public int TransactionObject
        {
            get { return _transactionObject; }
        }

        /// <summary>The session the transaction runs on.</summary>
        public DBSession DBSession
        {
            get { return _session; }
        }

        /// <summary>True once TransactionManager has committed the transaction.</summary>
        internal bool WasCommitted { get; set; }

        /// <summary>True once TransactionManager has rolled the transaction back.</summary>
        internal bool WasRolledBack { get; set; }
    }
}
