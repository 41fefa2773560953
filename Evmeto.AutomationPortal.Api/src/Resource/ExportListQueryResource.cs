/*
 * Holds one optional ListIds string, which is null when no value is given.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportListQueryResource
    {
        public string? ListIds { get; set; }
    }
}
