/*
 * Holds RootIntegrationTriggerResource items in BaseResponse for a successful call, or an error
 * response built from text, a message list or an exception.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RootIntegrationTriggerQueryResultResource : BaseResponse
    {
        /// <summary>
        /// Starts as an empty List, so a result with no triggers still returns an empty collection
        /// instead of null.
        /// </summary>
        public IReadOnlyList<RootIntegrationTriggerResource> Items { get; set; } = new List<RootIntegrationTriggerResource>();

        public RootIntegrationTriggerQueryResultResource() : base() { }

        public RootIntegrationTriggerQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public RootIntegrationTriggerQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        /// <summary>
        /// The thrower's HttpErrorCode is forwarded unchanged to BaseResponse.
        /// </summary>
        public RootIntegrationTriggerQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public RootIntegrationTriggerQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
