/*
 * Holds one optional DbQueryIds string, which is null when no value is given.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportDbQueryQueryResource
    {
        public string? DbQueryIds { get; set; }
    }
}
