/*
 * Reads and updates FileContent rows through the shared AppDbContext. The listing and single-item
 * reads project only Id, Name, FileName and ContentType, so the Content blob is never loaded
 * there, while DownloadFileContentAsync fetches the complete row. All reads are untracked.
 * UpdateFileContent only marks an entity for writing and ReloadAsync refreshes one from the
 * database; nothing here calls SaveChanges, so persisting is left to the caller.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class FileContentRepository : RepositoryBase, IFileContentRepository
{
    public FileContentRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer)
                                        : base(context, paginationService, modelSerializer)
    {

    }

    /// <summary>
    /// The filter runs on the full entity before the projection, so it may use any mapped column,
    /// while sorting runs on the four projected fields.
    /// </summary>
    public async Task<FileContentQueryResult> GetFileContentAsync(FileContentQuery query)
    {
        // Apply sorting and filtering
        IQueryable<FileContent> fileContentQuery = Context.FileContent
                                                          .AsNoTracking()
                                                          .ApplyQueryFilter(query.Filter)
                                                          .Select(fc => new FileContent
                                                          {
                                                              Id = fc.Id,
                                                              Name = fc.Name,
                                                              FileName = fc.FileName,
                                                              ContentType = fc.ContentType
                                                          })
                                                          .ApplySort(query.GetSortDictionary<FileContent>());

        // Apply limit if specified
        if (query.Limit > 0)
        {
            // A Limit of 0 or less means no cap; a Limit of 25 returns at most the first 25 rows
            // in sorted order.
            fileContentQuery = fileContentQuery.Take(query.Limit);
        }

        // Execute the query
        List<FileContent> result = await fileContentQuery.ToListAsync();

        // Only the items are returned, with no total count or paging data.
        return new FileContentQueryResult
        {
            Items = result
        };
    }

    public async Task<Result<FileContent>> GetFileContentAsync(int fileContentId)
    {
        // SingleOrDefaultAsync would throw if more than one row had this Id.
        FileContent? fileContent = await Context.FileContent
                                                .AsNoTracking()
                                                .Select(fc => new FileContent
                                                {
                                                    Id = fc.Id,
                                                    Name = fc.Name,
                                                    FileName = fc.FileName,
                                                    ContentType = fc.ContentType
                                                })
                                                .SingleOrDefaultAsync(a => a.Id == fileContentId);

        // A missing id is reported by throwing, not by returning a failed Result.
        if (fileContent == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(FileContent), fileContentId));
        }
        
        return new(fileContent);
    }

    public async Task<Result<FileContent>> DownloadFileContentAsync(int fileContentId)
    {
        // Include Content (blob)
        FileContent? fileContent = await Context.FileContent
                                                .AsNoTracking()
                                                .SingleOrDefaultAsync(a => a.Id == fileContentId);

        // Same not-found handling as the metadata lookup, so callers see one exception type for
        // both.
        if (fileContent == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(FileContent), fileContentId));
        }
        
        return new(fileContent);
    }

    public FileContent UpdateFileContent(FileContent fileContent)
    {
        // Update attaches the entity and marks it Modified, so every column is written on the next
        // SaveChanges, including Content, so the entity passed in is the whole record
        // (DownloadFileContentAsync), not one built from the projected queries.
        var entityEntry = Context.FileContent.Update(fileContent);
        // The returned entity is now tracked as Modified by the context.
        return entityEntry.Entity;
    }
    
    public async Task ReloadAsync(FileContent fileContent)
    {
        var entityEntry = Context.Entry(fileContent);
        // Overwrites this instance's values with the current database values, discarding any
        // unsaved edits made to it.
        await entityEntry.ReloadAsync();
    }
}
