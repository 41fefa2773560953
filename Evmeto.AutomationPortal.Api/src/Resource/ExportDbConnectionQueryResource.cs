/*
 * Holds one optional DbConnectionIds string, which is null when no value is given.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportDbConnectionQueryResource
    {
        public string? DbConnectionIds { get; set; }
    }
}
