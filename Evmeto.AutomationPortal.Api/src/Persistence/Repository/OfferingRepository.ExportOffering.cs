/*
 * Loads one offering for export, with its related data, in a single EF Core query that uses
 * filtered includes. Soft-deleted rows are left out at every level: the offering itself, fields,
 * list values, query parameters, field parameters, query outputs and child offerings. List values
 * come back sorted by Order. Child offerings get the same graph as the parent, but nothing is
 * loaded below the children.
 */
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    public partial class OfferingRepository : RepositoryBase, IOfferingRepository
    {
        /// <summary>
        /// Returns null when no offering has the id or the match is soft-deleted, because the query
        /// ends in FirstOrDefaultAsync.
        /// </summary>
        private async Task<Offering> GetExportOffering(int offeringId)
        {
            // Each Include chain repeats the same filter on Fields and on Children because EF Core
            // rejects a navigation that is included with different filters. If one copy of a
            // filter changes, every other copy must change to match. Connection is included
            // without a deleted check, and the integration triggers and markdown are not filtered.
            return await Context.Offerings
                .Where(offering => offering.Id == offeringId && offering.Deleted == false)
                .Include(s => s.IntegrationTriggers)
                .Include(o => o.OfferingMarkdown)
                .Include(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List).ThenInclude(l => l.Values
                    .Where(lv => lv.Deleted == false)
                    .OrderBy(lv => lv.Order))
                .Include(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.Connection)
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                .ThenInclude(o => o.IntegrationTriggers)
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.OfferingMarkdown)
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.List).ThenInclude(l => l.Values
                    .Where(lv => lv.Deleted == false)
                    .OrderBy(lv => lv.Order))
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false)).ThenInclude(o => o.Fields.Where(f => f.Deleted == false)).ThenInclude(f => f.Query).ThenInclude(q => q.Connection)
                .FirstOrDefaultAsync();
        }
    }
}
