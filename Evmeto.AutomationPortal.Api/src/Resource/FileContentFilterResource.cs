/*
 * Collects optional filters for querying stored file content by ID, display name, file name and
 * content type, each bound from its own query-string key.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FileContentFilterResource
    {
        [FromQuery(Name = "id")]
        public IdFilter? Id { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter? Name { get; set; }

        [FromQuery(Name = "fileName")]
        public StringFilter? FileName { get; set; }

        [FromQuery(Name = "contentType")]
        public StringFilter? ContentType { get; set; }
    }
}
