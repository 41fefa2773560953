/*
 * Queries file content, downloads one item as a FileContentResource and updates it; the update
 * returns a FileContentInfoResource instead of the full content.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IFileContentSvc
{
    Task<FileContentQueryResultResource> GetFileContentAsync(FileContentQueryResource queryResource);
    Task<ResultResource<FileContentResource>> DownloadFileContentAsync(int fileContentId);
    Task<ResultResource<FileContentInfoResource>> UpdateFileContentAsync(int fileContentId, UpdateFileContentResource updateFileContentResource);
}
