using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Base of the data-access errors.
    /// </summary>
    public class DataAccessException : BaseException
    {
        /// <summary>Wraps an error that is not a framework one, as UnknownDataAccessError.</summary>
        public DataAccessException(Exception inner)
            : base(inner, DataAccessErrorCode.UnknownDataAccessError)
        {
        }

        public DataAccessException(ErrorCode code, params object[] args)
            : base(code, args)
        {
        }

        public DataAccessException(Exception inner, ErrorCode code, params object[] args)
            : base(inner, code, args)
        {
        }
    }

    /// <summary>
    /// A failure of the persistence provider (NHibernate).
    /// </summary>
    public class ProviderException : DataAccessException
    {
        public ProviderException(Exception inner, ErrorCode code, params object[] args)
            : base(inner, code, args)
        {
        }
    }

    /// <summary>
    /// The session is null, unknown or unusable. Callers let it through unwrapped.
    /// </summary>
    public class InvalidSessionException : DataAccessException
    {
        public InvalidSessionException(ErrorCode code)
            : base(code)
        {
        }

        public InvalidSessionException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// The session was closed.
    /// </summary>
    public class DBSessionException : InvalidSessionException
    {
        public DBSessionException(ErrorCode code)
            : base(code)
        {
        }
    }

    /// <summary>
    /// The session is in no state to begin a transaction (null, busy or disconnected).
    /// </summary>
    public class InvalidSessionStateException : InvalidSessionException
    {
        public InvalidSessionStateException(ErrorCode code)
            : base(code)
        {
        }
    }

    /// <summary>
    /// A transaction could not be committed, rolled back or queried.
    /// </summary>
    public class InvalidTransactionException : DataAccessException
    {
        public InvalidTransactionException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// The database's security layer refused an insert.
    /// </summary>
    public class CreateSecurityException : DataAccessException
    {
        public CreateSecurityException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// The database's security layer refused an update.
    /// </summary>
    public class UpdateSecurityException : DataAccessException
    {
        public UpdateSecurityException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// The database's security layer refused a delete.
    /// </summary>
    public class DeleteSecurityException : DataAccessException
    {
        public DeleteSecurityException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// No connection could be had: the pool is full, or the blocking wait timed out.
    /// </summary>
    public class DBConnectionUnavailableException : DataAccessException
    {
        public DBConnectionUnavailableException(ErrorCode code)
            : base(code)
        {
        }
    }

    /// <summary>
    /// An optimistic concurrency conflict: the object was changed by someone else.
    /// </summary>
    public class StaleObjectException : DataAccessException
    {
        public StaleObjectException(Exception inner)
            : base(inner, DataAccessErrorCode.StaleObjectError)
        {
        }

        public StaleObjectException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }

    /// <summary>
    /// An object could not be locked (its type is not lockable).
    /// </summary>
    public class PessimisticLockException : DataAccessException
    {
        public PessimisticLockException(ErrorCode code, params object[] args)
            : base(code, args)
        {
        }
    }

    /// <summary>
    /// The credentials are missing.
    /// </summary>
    public class SecurityCredentialsException : DataAccessException
    {
        public SecurityCredentialsException(ErrorCode code)
            : base(code)
        {
        }
    }

    /// <summary>
    /// No object has the requested id.
    /// </summary>
    public class ObjectNotFoundException : DataAccessException
    {
        public ObjectNotFoundException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }
}
