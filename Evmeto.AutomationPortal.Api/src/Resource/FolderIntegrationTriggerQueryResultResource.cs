/*
 * Response envelope that carries a list of folder integration trigger resources, or error details
 * in their place. Each error constructor passes its messages, stack trace and, where given, HTTP
 * status to the BaseResponse base. Items starts as an empty list, so it is non-null unless a
 * caller assigns null.
 */
using System.Collections.Generic;
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderIntegrationTriggerQueryResultResource : BaseResponse
    {
        public IReadOnlyList<FolderIntegrationTriggerResource> Items { get; set; } = new List<FolderIntegrationTriggerResource>();

        public FolderIntegrationTriggerQueryResultResource()
        {
        }

        public FolderIntegrationTriggerQueryResultResource(string errorMessage, string stackTrace) :
            base(errorMessage, stackTrace)
        {
        }

        public FolderIntegrationTriggerQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) :
            base(errorMessages, stackTrace)
        {
        }

        public FolderIntegrationTriggerQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
        {
        }

        public FolderIntegrationTriggerQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
        {
            // Marks the token expiry separately from the error status, which comes from the
            // exception's HttpErrorCode.
            TokenExpired = true;
        }
    }
}
