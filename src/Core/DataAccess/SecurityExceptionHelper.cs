using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Recognises SQL Server's permission-denied error (229) in an exception chain and tells
    /// which statement it refused.
    /// </summary>
    public class SecurityExceptionHelper
    {
        private const int PermissionDeniedErrorNumber = 229;

        private static readonly SecurityExceptionHelper _instance = new SecurityExceptionHelper();

        /// <summary>The permission named in the message, e.g. "The INSERT permission was denied on the object ...".</summary>
        private static readonly Regex _permission = new Regex(@"\b(SELECT|INSERT|UPDATE|DELETE|EXECUTE)\b");

        private SecurityExceptionHelper()
        {
        }

        public static SecurityExceptionHelper Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Walks <paramref name="e"/> and its inner exceptions for a SqlException holding error
        /// 229, and classifies it by the statement its message names (INSERT, UPDATE, DELETE);
        /// anything else is NoException.
        /// </summary>
        public SecurityExceptionType GetExceptionType(Exception e)
        {
            for (Exception current = e; current != null; current = current.InnerException)
            {
                SqlException sqlException = current as SqlException;
                if (sqlException == null)
                {
                    continue;
                }
                foreach (SqlError error in sqlException.Errors)
                {
                    if (error.Number == PermissionDeniedErrorNumber)
                    {
                        return Classify(error.Message);
                    }
                }
            }
            return SecurityExceptionType.NoException;
        }

        private static SecurityExceptionType Classify(string message)
        {
            Match permission = _permission.Match(message ?? "");
            switch (permission.Value)
            {
                case "INSERT":
                    return SecurityExceptionType.CreateAccess;
                case "UPDATE":
                    return SecurityExceptionType.UpdateAccess;
                case "DELETE":
                    return SecurityExceptionType.DeleteAccess;
                default:
                    return SecurityExceptionType.NoException;
            }
        }
    }
}
