/*
 * Returns one offset-paged slice of T items with TotalCount, Count and Offset figures inside
 * BaseResponse. The caller fills the three numbers; nothing here derives them from Items or checks
 * that they agree.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OffsetQueryResultResource<T> : BaseResponse
    {
        public int TotalCount { get; set; }
        public int Count { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// Unlike the read-only Items of QueryResultResourceBase, this is a mutable IList, so items
        /// can be appended after construction.
        /// </summary>
        public IList<T> Items { get; set; } = new List<T>();

        public OffsetQueryResultResource() : base() { }

        public OffsetQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public OffsetQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public OffsetQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public OffsetQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
