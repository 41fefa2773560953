/*
 * Reads and stages changes to request attachments through the shared EF Core context. Metadata
 * reads project each row into a new RequestAttachment holding only id, field, request, creation
 * time, content type and name, so the file content is never loaded; the download method loads the
 * whole entity. Every read uses AsNoTracking, so returned objects are not tracked. Add and remove
 * only mark entities in the context and never call SaveChanges, so the caller must save for
 * anything to reach the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

/// <summary>
/// AttachmentRepository
/// </summary>
/// <param name="context"></param>
/// <param name="paginationService"></param>
/// <param name="modelSerializer"></param>
public class RequestAttachmentRepository(
    AppDbContext context,
    IPaginationService paginationService,
    IModelSerializer modelSerializer)
    : RepositoryBase(context, paginationService, modelSerializer), IRequestAttachmentRepository
{
    
    /// <summary>
    /// Add a request attachment
    /// </summary>
    /// <param name="requestAttachment"></param>
    /// <returns></returns>
    public async Task<Result<RequestAttachment>> AddRequestAttachmentAsync(RequestAttachment requestAttachment)
    {
        // AddAsync marks the entity as Added; the row is inserted only when the caller saves the
        // context.
        var savedAttachment = await Context.RequestAttachments.AddAsync(requestAttachment);
        return new Result<RequestAttachment>(savedAttachment.Entity);
    }

    /// <summary>
    /// Returns the request attachment, excluding the file content
    /// </summary>
    /// <param name="requestAttachmentId"></param>
    /// <returns></returns>
    /// <exception cref="Domain.Exception.ResourceNotFoundException"></exception>
    public async Task<Result<RequestAttachment>> GetRequestAttachmentAsync(int requestAttachmentId)
    {
        // The filter on Id comes after the projection but still runs in the database;
        // SingleOrDefaultAsync throws if more than one row matches.
        var requestAttachment = await Context.RequestAttachments
            .AsNoTracking()
            .Select(a=> new RequestAttachment
        {
            Id = a.Id,
            FieldId = a.FieldId,
            RequestId = a.RequestId,
            Created = a.Created,
            ContentType = a.ContentType,
            Name = a.Name,
        })
            .SingleOrDefaultAsync(a => a.Id == requestAttachmentId);

        // A missing id is reported as an exception, not an empty result.
        if (requestAttachment == null)
        {
            throw new Domain.Exception.ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(RequestAttachment),
                requestAttachmentId));
        }

        return new Result<RequestAttachment>(requestAttachment);
    }

    /// <summary>
    /// Returns the attachments for a request, excluding the file content
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    public async Task<RequestAttachmentQueryResult> GetRequestAttachmentsAsync(int requestId, RequestAttachmentQuery query)
    {
        // Unknown sort columns throw OrderByException here, before any query is built.
        var dictSort = query.GetSortDictionary<RequestAttachment>();

        // The filter and request restriction apply to the full entity before projection; sorting
        // then applies to the projected columns.
        var requestAttachments = Context.RequestAttachments
            .AsNoTracking()
            .ApplyQueryFilter(query.Filter)
            .Where(a => a.RequestId == requestId)
            .Select(a=> new RequestAttachment
            {
                Id = a.Id,
                FieldId = a.FieldId,
                RequestId = a.RequestId,
                Created = a.Created,
                ContentType = a.ContentType,
                Name = a.Name,
            })
            .ApplySort(dictSort);

        // A Limit of zero or less means no cap; a Limit of 20 keeps the first 20 rows after
        // sorting.
        if (query.Limit > 0)
        {
            requestAttachments = requestAttachments.Take(query.Limit);
        }

        // The query runs only here, with filter, sort and limit applied in the database.
        var items = await requestAttachments.ToListAsync();

        var attachments = new RequestAttachmentQueryResult { Items = items };

        return attachments;
    }

    /// <summary>
    /// Return all the data, including the file content, for a request attachment
    /// </summary>
    /// <param name="requestAttachmentId"></param>
    /// <returns></returns>
    /// <exception cref="Domain.Exception.ResourceNotFoundException"></exception>
    public async Task<Result<RequestAttachment>> DownloadRequestAttachmentAsync(int requestAttachmentId)
    {
        // No projection here, so the file content is loaded along with the metadata.
        var requestAttachment = await Context.RequestAttachments
            .AsNoTracking()
            .SingleOrDefaultAsync(a => a.Id == requestAttachmentId);

        if (requestAttachment == null)
        {
            throw new Domain.Exception.ResourceNotFoundException(string.Format(Resources.ResourceNotFound,
                nameof(RequestAttachment),
                requestAttachmentId));
        }

        return new Result<RequestAttachment>(requestAttachment);
    }

    /// <summary>
    /// Remove a request attachment
    /// </summary>
    /// <param name="requestAttachment"></param>
    public void RemoveRequestAttachment(RequestAttachment requestAttachment)
    {
        // Remove attaches an untracked instance and marks it Deleted; the row goes only when the
        // caller saves.
        Context.RequestAttachments.Remove(requestAttachment);
    }
}
