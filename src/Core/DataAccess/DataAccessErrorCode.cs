/*
 * Defines the data-access component's error codes as constant ErrorCode values. They are numbered
 * 1001 to 1033, one apart, in alphabetical order of name. These values sit inside the 1000-1999
 * block that the summary gives this component.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Error codes of the data-access component (1000-1999).
    /// </summary>
    public static class DataAccessErrorCode
    {
        /// <summary>
        /// C# allows a const of ErrorCode only if ErrorCode is an enum, so each code is an integer
        /// cast into that enum. Such a cast gives a valid value even when the enum declares no
        /// member with that number. Numbering starts at 1001, so 1000 itself is left unassigned.
        /// </summary>
        public const ErrorCode BeginAutoLogActivityError = (ErrorCode)1001;
        public const ErrorCode BeginTransactionError = (ErrorCode)1002;
        public const ErrorCode BlockingModeTimeoutError = (ErrorCode)1003;
        public const ErrorCode CloseSessionError = (ErrorCode)1004;
        public const ErrorCode CommitTransactionError = (ErrorCode)1005;
        public const ErrorCode ConnectionPoolFullError = (ErrorCode)1006;
        public const ErrorCode CreateSecurityError = (ErrorCode)1007;
        public const ErrorCode DBSessionWasClosedError = (ErrorCode)1008;
        public const ErrorCode DeleteSecurityError = (ErrorCode)1009;
        public const ErrorCode DropCredentialError = (ErrorCode)1010;
        public const ErrorCode EndAutoLogActivityError = (ErrorCode)1011;
        public const ErrorCode FlushSessionError = (ErrorCode)1012;
        public const ErrorCode GenerateIdentifierError = (ErrorCode)1013;
        public const ErrorCode GetConnectionError = (ErrorCode)1014;
        public const ErrorCode InitializationError = (ErrorCode)1015;
        public const ErrorCode InvalidFilterParameter = (ErrorCode)1016;
        public const ErrorCode InvalidParameterTypeForFilterParameter = (ErrorCode)1017;
        public const ErrorCode InvalidSessionError = (ErrorCode)1018;
        public const ErrorCode InvalidTransactionError = (ErrorCode)1019;
        public const ErrorCode NoObjectFoundError = (ErrorCode)1020;
        public const ErrorCode NullSecurityCredentialsError = (ErrorCode)1021;
        public const ErrorCode NullSessionError = (ErrorCode)1022;
        public const ErrorCode OpenSessionError = (ErrorCode)1023;
        public const ErrorCode PessimisticLockError = (ErrorCode)1024;
        public const ErrorCode ReturnConnectionError = (ErrorCode)1025;
        public const ErrorCode RollbackTransactionError = (ErrorCode)1026;
        public const ErrorCode SessionDisconnectedError = (ErrorCode)1027;
        public const ErrorCode SetCredentialError = (ErrorCode)1028;
        public const ErrorCode StaleObjectError = (ErrorCode)1029;
        public const ErrorCode TransactionInProgressError = (ErrorCode)1030;
        public const ErrorCode UnknownDataAccessError = (ErrorCode)1031;
        public const ErrorCode UnknownProviderError = (ErrorCode)1032;
        /// <summary>
        /// 1033 is the highest code in use. A new code added here as 1034 leaves every existing
        /// value unchanged. Slotting it in by name instead would shift the numbers of all the codes
        /// after it.
        /// </summary>
        public const ErrorCode UpdateSecurityError = (ErrorCode)1033;
    }
}
