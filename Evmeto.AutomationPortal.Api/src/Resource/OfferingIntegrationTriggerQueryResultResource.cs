/*
 * Returns OfferingIntegrationTriggerResource items inside BaseResponse. The default constructor
 * yields an empty success result; the others fill BaseResponse from a message, a message list or
 * an exception, and the TokenExpiredException overload also sets TokenExpired.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingIntegrationTriggerQueryResultResource : BaseResponse
    {
        /// <summary>
        /// Typed as a read-only list; it starts as an empty List, so consumers do not meet null
        /// before a caller sets it.
        /// </summary>
        public IReadOnlyList<OfferingIntegrationTriggerResource> Items { get; set; } = new List<OfferingIntegrationTriggerResource>();

        public OfferingIntegrationTriggerQueryResultResource() : base() { }

        public OfferingIntegrationTriggerQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public OfferingIntegrationTriggerQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public OfferingIntegrationTriggerQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public OfferingIntegrationTriggerQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
