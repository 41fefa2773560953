/*
 * Holds one optional LogIds string, which is null when no value is given.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportLogQueryResource
    {
        public string? LogIds { get; set; }
    }
}
