/*
 * Returns ServiceIntegrationTriggerResource items wrapped in BaseResponse. The parameterless
 * constructor gives an empty success result to be filled; the rest pass failure details to
 * BaseResponse, and the TokenExpiredException overload also sets TokenExpired.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceIntegrationTriggerQueryResultResource : BaseResponse
    {
        public IReadOnlyList<ServiceIntegrationTriggerResource> Items { get; set; } = new List<ServiceIntegrationTriggerResource>();

        public ServiceIntegrationTriggerQueryResultResource() : base() { }

        public ServiceIntegrationTriggerQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        /// <summary>
        /// Takes several messages that share one stack trace and hands them to BaseResponse as a
        /// collection.
        /// </summary>
        public ServiceIntegrationTriggerQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public ServiceIntegrationTriggerQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public ServiceIntegrationTriggerQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
