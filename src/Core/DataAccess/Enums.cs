namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The database a connection or session is for. Several names share a value: there are two
    /// pools, the transactional (default) one and the report (system) one.
    /// </summary>
    public enum DBConnectionType
    {
        Transactional = 0,
        DefaultDatabase = 0,
        Default = 0,
        MAIN = 0,
        Report = 1,
        SystemDatabase = 1,
        ReadOnly = 1,
        /// <summary>Alias of Report: the pools keep the security context off these connections.</summary>
        Session = 1
    }

    /// <summary>
    /// Whether a new session is bound to a connection at once (Connected) or on Connect().
    /// </summary>
    public enum ConnectionType
    {
        Connected = 0,
        ReadCommitted = 0,
        Disconnected = 1
    }

    /// <summary>
    /// The kind of permission failure an exception reports, if any.
    /// </summary>
    public enum SecurityExceptionType
    {
        NoException = 0,
        CreateAccess = 1,
        Insert = 1,
        CreateException = 1,
        UpdateAccess = 2,
        Update = 2,
        UpdateException = 2,
        DeleteAccess = 3,
        Delete = 3,
        DeleteException = 3
    }

    /// <summary>
    /// The direction of a stored-procedure parameter.
    /// </summary>
    public enum DBParameterType
    {
        In,
        Out,
        InOut,
        Return
    }

    /// <summary>
    /// What a full connection pool does: wait for a connection, or fail at once.
    /// </summary>
    public enum BlockMode
    {
        Blocking,
        NonBlocking
    }

    /// <summary>
    /// ODBC SQLConfigDataSource request codes.
    /// </summary>
    public enum DsnAction
    {
        /// <summary>ODBC_ADD_DSN: add a user data source.</summary>
        UserDSNADD = 1
    }
}
