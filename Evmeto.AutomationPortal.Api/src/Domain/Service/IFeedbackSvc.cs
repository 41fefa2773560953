/*
 * Lists, fetches and creates feedback, purges it, and exports by query or by id; it declares no
 * update, delete or import.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IFeedbackSvc
{
    Task<QueryResultResource<FeedbackResource>> GetFeedbackAsync(FeedbackQueryResource queryResource);
    Task<ResultResource<FeedbackResource>> GetFeedbackAsync(int feedbackId);
    Task<ResultResource<FeedbackResource>> CreateFeedbackAsync(NewFeedbackResource newFeedbackResource);
    /// <summary>
    /// Takes no arguments and returns a PurgeResultResource.
    /// </summary>
    Task<PurgeResultResource> PurgeAsync();
    Task<ResultResource<ExportResource>> ExportAsync(ExportFeedbackQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int feedbackId);
}
