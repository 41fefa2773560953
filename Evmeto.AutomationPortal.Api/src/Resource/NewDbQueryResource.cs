/*
 * Payload for creating a database query. It holds the command text and command type, the id of the
 * connection it runs on, a name and description, and collections for outputs, parameters and field
 * parameters. Each collection is null unless a value is supplied.
 */
using System.Collections.Generic;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewDbQueryResource
    {
        public string CommandText { get; set; }

        public SqlCommandType CommandType { get; set; }

        public int ConnectionId { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public ICollection<QueryOutputResource> QueryOutputs { get; set; }

        public ICollection<QueryParameterResource> QueryParameters { get; set; }

        public ICollection<QueryFieldParameterResource> FieldParameters { get; set; }
    }
}
