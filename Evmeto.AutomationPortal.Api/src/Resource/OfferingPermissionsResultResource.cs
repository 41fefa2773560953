/*
 * Carries a list of OfferingResource items in BaseResponse, or a failure built from error text or
 * an exception; nothing here filters or checks the items.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingPermissionsResultResource : BaseResponse
    {
        public IReadOnlyList<OfferingResource> Items { get; set; } = new List<OfferingResource>();

        public OfferingPermissionsResultResource() : base() { }

        public OfferingPermissionsResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public OfferingPermissionsResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        /// <summary>
        /// An HttpException supplies its own HTTP error code, so BaseResponse receives whatever
        /// code the thrower chose.
        /// </summary>
        public OfferingPermissionsResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public OfferingPermissionsResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
