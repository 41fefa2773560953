/*
 * Query-string filter for folder-scoped integration triggers, adding a folder id filter to the
 * shared trigger filters it inherits.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderIntegrationTriggerFilterResource : IntegrationTriggerFilterResourceBase
    {
        [FromQuery(Name = "folderId")]
        public IdFilter FolderId { get; set; }
    }
}
