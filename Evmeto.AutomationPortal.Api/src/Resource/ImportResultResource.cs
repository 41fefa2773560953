/*
 * Import outcome sent back to callers, built on BaseResponse. Each constructor passes its error
 * input to the base constructor, and only the token-expiry constructor also sets TokenExpired.
 */
using System.Collections.Generic;
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ImportResultResource : BaseResponse
    {
        public ImportResultResource()
        {
        }

        public ImportResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace)
        {
        }

        public ImportResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace)
        {
        }

        /// <summary>
        /// The exception's HttpErrorCode is passed through so the error code is carried into the
        /// response.
        /// </summary>
        public ImportResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
        {
        }

        public ImportResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
        {
            // No other constructor sets this flag, so a response is marked as token-expired only
            // when it is built from a TokenExpiredException.
            TokenExpired = true;
        }
    }
}
