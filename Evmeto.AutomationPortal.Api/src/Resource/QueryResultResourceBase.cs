/*
 * Shared base for paged query results: a read-only item list plus counts, direction flags and
 * boundary ids of type TId, all set by callers. Its protected constructors map messages,
 * HttpException, SqlException and TokenExpiredException onto BaseResponse for subclasses to reuse.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class QueryResultResourceBase<T, TId> : BaseResponse
    {
        /// <summary>
        /// Array.Empty returns a cached zero-length array, so an empty result allocates nothing and
        /// is not null unless a caller assigns null.
        /// </summary>
        public IReadOnlyList<T> Items { get; set; } = System.Array.Empty<T>();

        public int ItemCount { get; set; }

        public int PageSize { get; set; }

        public bool HasPrevious { get; set; }

        public bool HasNext { get; set; }

        /// <summary>
        /// With TId as int? or string, the default is null, so FirstId and LastId stay null until
        /// set.
        /// </summary>
        public TId FirstId { get; set; }

        public TId LastId { get; set; }

        protected QueryResultResourceBase() : base() { }

        protected QueryResultResourceBase(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        protected QueryResultResourceBase(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        protected QueryResultResourceBase(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        protected QueryResultResourceBase(SqlException exception) : base(exception.Message, exception.StackTrace, HttpStatusCode.Forbidden) { }

        protected QueryResultResourceBase(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
