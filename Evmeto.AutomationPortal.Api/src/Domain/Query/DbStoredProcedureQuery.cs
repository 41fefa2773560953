/*
 * Paging input whose offset defaults to 0 and whose page size defaults to 50.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class DbStoredProcedureQuery
    {
        public int? Offset { get; set; } = 0;

        public int? PageSize { get; set; } = 50;
    }
}
