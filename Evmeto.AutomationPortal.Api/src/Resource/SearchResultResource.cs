/*
 * Returns SearchItemResource items in BaseResponse, or a failure response made from error text, a
 * message list or an exception.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class SearchResultResource : BaseResponse
    {
        public IReadOnlyList<SearchItemResource> Items { get; set; } = new List<SearchItemResource>();

        public SearchResultResource() : base() { }

        /// <summary>
        /// For failures given as plain text with a stack trace; no status code is passed, so any
        /// status is left to BaseResponse.
        /// </summary>
        public SearchResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public SearchResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public SearchResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public SearchResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
