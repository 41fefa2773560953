/*
 * Carries WikiItemResource items inside BaseResponse, or a failure built from a message, a message
 * list or an exception; items are stored as given, without filtering.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WikiItemPermissionsResultResource : BaseResponse
    {
        public IReadOnlyList<WikiItemResource> Items { get; set; } = new List<WikiItemResource>();

        public WikiItemPermissionsResultResource() : base() { }

        public WikiItemPermissionsResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public WikiItemPermissionsResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public WikiItemPermissionsResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        /// <summary>
        /// Passes ErrorMessages rather than Message, and sets TokenExpired only after BaseResponse
        /// has been constructed.
        /// </summary>
        public WikiItemPermissionsResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
