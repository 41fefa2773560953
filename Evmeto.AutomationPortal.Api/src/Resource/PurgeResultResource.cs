/*
 * Response for a purge operation whose constructors only forward to BaseResponse: no arguments for
 * success, one or many error messages with a stack trace, or an exception's details. An
 * HttpException contributes its single Message and HTTP error code, while a TokenExpiredException
 * contributes its ErrorMessages collection and also marks the response.
 */
using System.Collections.Generic;

using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class PurgeResultResource : BaseResponse
    {
        public PurgeResultResource() : base()
        {
        }

        public PurgeResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace)
        {
        }

        public PurgeResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace)
        {
        }

        public PurgeResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
        {
        }

        /// <summary>
        /// Specialized constructor to accommodate tokenexpiredexception.  Any changes are most likely to affect TokenExpiredExceptionFilter.cs
        /// </summary>
        /// <param name="exception"></param>
        public PurgeResultResource(TokenExpiredException exception) : base(exception.ErrorMessages , exception.StackTrace, exception.HttpErrorCode)
        {
            // Only this constructor sets the flag; the others leave it at its base value.
            TokenExpired = true;
        }
    }
}
