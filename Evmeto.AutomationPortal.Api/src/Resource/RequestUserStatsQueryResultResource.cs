/*
 * Paged result of RequestUserStatsResource items whose boundary ids are strings, built on
 * QueryResultResourceBase. No SqlException overload is declared here, so that base constructor
 * cannot be reached through this type.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestUserStatsQueryResultResource : QueryResultResourceBase<RequestUserStatsResource, string>
    {
        /// <summary>
        /// Leaves Items as the base's empty array and FirstId and LastId null until the caller
        /// fills them.
        /// </summary>
        public RequestUserStatsQueryResultResource() : base() { }

        public RequestUserStatsQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public RequestUserStatsQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public RequestUserStatsQueryResultResource(HttpException exception) : base(exception) { }

        public RequestUserStatsQueryResultResource(TokenExpiredException exception) : base(exception) { TokenExpired = true; }
    }
}
