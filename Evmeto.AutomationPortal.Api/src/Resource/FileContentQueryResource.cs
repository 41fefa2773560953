/*
 * Combines the limited query options with a file-content filter and sets no default sort of its
 * own.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FileContentQueryResource : LimitedQueryResource
    {
        [FromQuery(Name = "filter")]
        public FileContentFilterResource? Filter { get; set; }
    }
}
