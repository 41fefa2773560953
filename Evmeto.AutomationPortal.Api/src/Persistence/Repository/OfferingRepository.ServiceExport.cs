using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
    public partial class OfferingRepository : RepositoryBase, IOfferingRepository
    {
        /// <summary>
        /// Builds the export for one service and its non-deleted request items; throws
        /// ResourceNotFoundException when the id matches no live service.
        /// </summary>
        public async Task<Result<Export>> ExportByServiceIdAsync(int serviceId)
        {
            // Deleted services count as missing, so a soft-deleted service cannot be exported.
            Service? service = await Context.Services
                .Include(s => s.IntegrationTriggers)
                .FirstOrDefaultAsync(s => s.Id == serviceId && s.Deleted == false);

            // A missing service is reported by throwing, not by a failed Result; callers must
            // handle the exception.
            if (service == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Service", serviceId));
            }

            // Only top-level items (ItemParentId null) are loaded here, with one level of
            // non-deleted children below them; deeper descendants are not loaded by this query.
            // Each repeated Include of Fields or Children carries the same Deleted filter because
            // EF Core rejects differing filters on the same navigation within one query. List
            // values come back sorted by Order, so the export keeps the display order of options.
            List<Offering> offerings = Context.Offerings.Where(offering => offering.Deleted == false && offering.ServiceId == serviceId && offering.ItemParentId == null)
                   .Include(s => s.IntegrationTriggers)
                   .Include(o => o.OfferingMarkdown)
                   .Include(o => o.Fields.Where(f => f.Deleted == false))
                       .ThenInclude(f => f.List)
                       .ThenInclude(l => l!.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                   .Include(o => o.Fields.Where(f => f.Deleted == false))
                   .ThenInclude(f => f.Query)
                   .ThenInclude(q => q!.QueryParameters.Where(qp => qp.Deleted == false))
                   .Include(o => o.Fields.Where(f => f.Deleted == false))
                   .ThenInclude(f => f.Query)
                   .ThenInclude(q => q!.FieldParameters.Where(fp => fp.Deleted == false))
                   .Include(o => o.Fields.Where(f => f.Deleted == false))
                   .ThenInclude(f => f.Query)
                   .ThenInclude(q => q!.QueryOutputs.Where(qo => qo.Deleted == false))
                   .Include(o => o.Fields.Where(f => f.Deleted == false))
                   .ThenInclude(f => f.Query)
                   .ThenInclude(q => q!.Connection)
                   .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.IntegrationTriggers)
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.OfferingMarkdown)
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.List)
                        .ThenInclude(l => l!.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                        .ThenInclude(q => q!.QueryParameters.Where(qp => qp.Deleted == false))
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                        .ThenInclude(q => q!.FieldParameters.Where(fp => fp.Deleted == false))
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                        .ThenInclude(q => q!.QueryOutputs.Where(qo => qo.Deleted == false))
                        .Include(o => o.Children.Where(offering => offering.Deleted == false))
                        .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                        .ThenInclude(q => q!.Connection)
                   .ToList();

            // The service's UniqueId and ParentType.Service mark these offerings as children of
            // the service in the serialized export.
            return await SerializeOfferings(service.UniqueId, ParentType.Service, service, offerings);
        }
    }
}
