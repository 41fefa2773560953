/*
 * Returns RequestStateStatsResource items inside BaseResponse; success results use the default
 * constructor and fill Items, failures use one of the others.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestStateStatsQueryResultResource : BaseResponse
    {
        public IReadOnlyList<RequestStateStatsResource> Items { get; set; } = new List<RequestStateStatsResource>();

        public RequestStateStatsQueryResultResource() : base() { }

        public RequestStateStatsQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public RequestStateStatsQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public RequestStateStatsQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        /// <summary>
        /// BaseResponse runs first with the exception's messages, stack trace and code;
        /// TokenExpired is then set true, so the response flags expiry separately from the error
        /// code.
        /// </summary>
        public RequestStateStatsQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
