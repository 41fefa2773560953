/*
 * Request body for updating a database query: command text, an SqlCommandType, a connection id, a
 * name and description, and three collections of outputs, parameters and field parameters. Each
 * collection starts empty, so an omitted one is empty rather than null.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateDbQueryResource
    {
        public string CommandText { get; set; }

        public SqlCommandType CommandType { get; set; }

        public int ConnectionId { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public ICollection<QueryOutputResource> QueryOutputs { get; set; } = new List<QueryOutputResource>();

        public ICollection<QueryParameterResource> QueryParameters { get; set; } = new List<QueryParameterResource>();

        public ICollection<QueryFieldParameterResource> FieldParameters { get; set; } = new List<QueryFieldParameterResource>();

    }
}
