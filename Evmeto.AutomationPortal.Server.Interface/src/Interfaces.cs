/*
 * Declares the server-side service contracts for reading configuration settings and logo or
 * favicon file content, comparing and storing hashes of that content, saving it under a web root
 * path, and acquiring write locks keyed by file path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Server.Interface
{
    public interface IConfigSettingsSvc
    {
        Task<ConfigSettings> GetConfigSettingsAsync();
    }
    public interface IFileContentDiskSvc
    {
        Task SaveLogoToDiskAsync(string webRootPath, List<FileContent> logoList);
        Task SaveFaviconToDiskAsync(string webRootPath, List<FileContent> faviconList);
    }
    public interface IFileContentHashSvc
    {
        /// <summary>
        /// The hash comes in as a pending task, so the caller can start computing it before the
        /// call.
        /// </summary>
        Task<bool> CheckHashAsync(FileContent fileContent, Task<byte[]> hashTask);
        Task SetHashAsync(FileContent fileContent, Task<byte[]> hashTask);
    }
    public interface IFileContentSvc
    {
        Task<List<FileContent>> GetLogoAsync();
        Task<List<FileContent>> GetFaviconAsync();
    }
    public interface IFileWriteLockSvc
    {
        /// <summary>
        /// The lock is returned as an IDisposable handle, and the wait can be cancelled through the
        /// token.
        /// </summary>
        Task<IDisposable> AcquireLockAsync(string filePath, CancellationToken cancellationToken = default);
    }
}
