/*
 * Declares access to feedback: a query returning a QueryResult, an id lookup and add returning
 * Result, reload, purge, and three export overloads.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IFeedbackRepository
{
    Task<QueryResult<Feedback>> GetFeedbackAsync(FeedbackQuery query);
    Task<Result<Feedback>> GetFeedbackAsync(int feedbackId);
    Task<Result<Feedback>> AddAsync(Feedback feedback);
    Task ReloadAsync(Feedback feedback);
    void Purge();
    /// <summary>
    /// The three ExportAsync overloads differ only by scope: no argument, one feedback id, or an
    /// array of ids.
    /// </summary>
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportAsync(int feedbackId);
    Task<Result<Export>> ExportAsync(int[] feedbackIds);
}
