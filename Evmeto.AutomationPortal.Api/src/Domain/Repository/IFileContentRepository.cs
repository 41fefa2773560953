/*
 * Declares read and update access to stored file content: a query with its own
 * FileContentQueryResult type, separate get and download calls by id, and reload.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IFileContentRepository
{
    Task<FileContentQueryResult> GetFileContentAsync(FileContentQuery query);
    Task<Result<FileContent>> GetFileContentAsync(int fileContentId);
    Task<Result<FileContent>> DownloadFileContentAsync(int fileContentId);
    /// <summary>
    /// Update is synchronous and returns a FileContent rather than a Result.
    /// </summary>
    FileContent UpdateFileContent(FileContent fileContent);
    Task ReloadAsync(FileContent fileContent);
}
