/*
 * Generic response envelope that wraps one resource of type T, or error details in its place. The
 * constructors map each kind of failure onto the BaseResponseResource base: plain messages with a
 * stack trace, HttpException with its own status code, SqlException, and TokenExpiredException,
 * which also sets TokenExpired.
 */
using System.Collections.Generic;
using System.Net;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ResultResource<T> : BaseResponseResource<T>
    {
        public ResultResource()
        {
        }

        public ResultResource(T resource) : base(resource)
        {
        }

        public ResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace)
        {
        }

        public ResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages,
            stackTrace)
        {
        }

        public ResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
        {
        }

        /// <summary>
        /// Every SQL exception is reported as 403 Forbidden, whatever its error number, with its
        /// message and stack trace passed through.
        /// </summary>
        public ResultResource(SqlException exception) : base(exception.Message, exception.StackTrace, HttpStatusCode.Forbidden)
        {
        }

        public ResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
        {
            TokenExpired = true;
        }
    }
}
