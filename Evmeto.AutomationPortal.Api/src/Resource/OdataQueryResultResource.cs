/*
 * Returns one page of T items in an OData-style shape: a next-page link, a page count and an
 * optional total, inside BaseResponse. The error constructors forward the message, stack trace and
 * HTTP code to BaseResponse.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OdataQueryResultResource<T> : BaseResponse
    {
        public string NextLink { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Nullable, so a result may leave the total unset, while Count is a plain int and always
        /// has a value.
        /// </summary>
        public int? TotalCount { get; set; }
        public IList<T> Items { get; set; } = new List<T>();

        public OdataQueryResultResource() : base() { }

        public OdataQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public OdataQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public OdataQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public OdataQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
