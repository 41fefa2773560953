/*
 * Builds an export for one folder offering: it loads the folder, then every non-deleted offering
 * directly under it together with that offering's triggers, markdown, fields, lists, queries and
 * non-deleted children, and passes the folder and that list to SerializeOfferings. A missing or
 * soft-deleted folder raises ResourceNotFoundException instead of returning a failed result. The
 * eager loading reaches two levels below the folder.
 */
#pragma warning disable S4487
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    /// <summary>
    ///     CRUD operations for an <see cref="Offering" />
    /// </summary>
    public partial class OfferingRepository : RepositoryBase, IOfferingRepository
    {
        /// <summary>
        /// Returns the serialized export of the folder with id folderId; the Result itself comes
        /// from SerializeOfferings.
        /// </summary>
        public async Task<Result<Domain.ImportExport.Export>> ExportByFolderIdAsync(int folderId)
        {
            // Only the folder's integration triggers are loaded here, because the folder supplies
            // its own entity and UniqueId to the serializer, not its fields.
            var folder = await Context.Offerings
                .Include(s => s.IntegrationTriggers)
                .FirstOrDefaultAsync(f => f.Id == folderId && f.Deleted == false);

            // The Deleted == false filter means a soft-deleted folder lands here exactly like an
            // id that does not exist.
            if (folder == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", folderId));
            }

            // Each filtered Include of the same navigation repeats the identical Where, because EF
            // Core rejects one navigation included with different filters; if you change one
            // filter, change every copy. List values are ordered by Order so the export keeps
            // their display sequence. The Children branch repeats the whole field graph for
            // grandchildren. ToList runs synchronously and materializes everything before
            // serialization begins.
            var offerings = Context.Offerings
                .Where(offering => offering.Deleted == false && offering.ItemParentId == folderId)
                .Include(s => s.IntegrationTriggers)
                .Include(o => o.OfferingMarkdown)
                .Include(o => o.Fields.Where(f => f.Deleted == false))
                    .ThenInclude(f => f.List)
                        .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(o => o.Fields.Where(f => f.Deleted == false))
                    .ThenInclude(f => f.Query)
                        .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false))
                    .ThenInclude(f => f.Query)
                        .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false))
                    .ThenInclude(f => f.Query)
                        .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(o => o.Fields.Where(f => f.Deleted == false))
                    .ThenInclude(f => f.Query)
                        .ThenInclude(q => q.Connection)
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.IntegrationTriggers)
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.OfferingMarkdown)
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.List)
                            .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                            .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                            .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                            .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(o => o.Children.Where(offering => offering.Deleted == false))
                    .ThenInclude(o => o.Fields.Where(f => f.Deleted == false))
                        .ThenInclude(f => f.Query)
                            .ThenInclude(q => q.Connection)
            .ToList();

            // The folder's UniqueId, tagged with ParentType.Folder, identifies the parent under
            // which the loaded offerings are serialized.
            return await SerializeOfferings(folder.UniqueId, ParentType.Folder, folder, offerings);
        }
    }
}
