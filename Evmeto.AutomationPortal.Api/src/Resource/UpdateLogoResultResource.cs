/*
 * Wraps the result of a logo update in a BaseResponse, with constructors that fill its error
 * fields from plain messages or from an HttpException or TokenExpiredException.
 */
using System.Collections.Generic;
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateLogoResultResource : BaseResponse
    {
        public UpdateLogoResultResource()
        {
        }

        public UpdateLogoResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace)
        {
        }

        public UpdateLogoResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace)
        {
        }

        public UpdateLogoResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
        {
        }

        /// <summary>
        /// Passes the full ErrorMessages list rather than one Message, then also sets TokenExpired.
        /// </summary>
        public UpdateLogoResultResource(TokenExpiredException exception)
            : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
        {
            this.TokenExpired = true;
        }
    }
}
