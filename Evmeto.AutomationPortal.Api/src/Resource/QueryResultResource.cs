/*
 * Concrete result page of T items whose FirstId and LastId are nullable ints; all fields and error
 * handling come from QueryResultResourceBase.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class QueryResultResource<T> : QueryResultResourceBase<T, int?>
    {
        public QueryResultResource() : base() { }

        public QueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public QueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public QueryResultResource(HttpException exception) : base(exception) { }

        /// <summary>
        /// Accepts a SqlException, which the base class reports with a Forbidden status whatever
        /// the database error was.
        /// </summary>
        public QueryResultResource(SqlException exception) : base(exception) { }

        public QueryResultResource(TokenExpiredException exception) : base(exception) { TokenExpired = true;  }
    }
}
