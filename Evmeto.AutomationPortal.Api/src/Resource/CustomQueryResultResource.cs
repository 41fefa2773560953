/*
 * Holds a query result as rows of T values, each row itself a list, plus total, count and offset
 * paging figures, on top of BaseResponse. The other constructors build failure responses by
 * passing the exception details to BaseResponse.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class CustomQueryResultResource<T> : BaseResponse
    {
        public int TotalCount { get; set; }
        public int Count { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// Starts empty, so a result with no rows serializes an empty list rather than null unless
        /// a caller assigns null.
        /// </summary>
        public IList<IList<T>> Rows { get; set; } = new List<IList<T>>();

        public CustomQueryResultResource() : base() { }

        public CustomQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public CustomQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public CustomQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public CustomQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
