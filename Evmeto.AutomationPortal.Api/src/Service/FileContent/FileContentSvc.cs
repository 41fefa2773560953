/*
 * Serves file-content records: listing and downloading map API resources to domain types around
 * one repository call, and each public entry point hands its worker to the base Invoke with its
 * own error resource. Updating requires an administrator or developer, loads the full record, and
 * lets UpdateFileContentSetter change that entity in place. It writes and commits through the
 * repository and unit of work only when something actually changed. In the development
 * environment, a successful update of a record whose name starts with logo also rebuilds the
 * client's index_dev.html logo script from all logo records and copies their bytes into the
 * client's public/logo folder.
 */
using System.Text.Json;
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace Evmeto.AutomationPortal.Api.Service.FileContent
{
    using FileContent = Evmeto.AutomationPortal.Common.Domain.Model.FileContent;
    /// <summary>
    ///     Represents a service for FileContent entity.
    /// </summary>
    /// <seealso cref="Evmeto.AutomationPortal.Api.Domain.Service.IFileContentSvc" />
    public class FileContentSvc : SvcBase<FileContentSvc>, IFileContentSvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IFileContentRepository _fileContentRepository;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Only read to decide whether the development-only client file rewrite runs after an
        /// update.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileContentSvc" /> class.
        /// </summary>
        /// <param name="permissionSvc">The permission SVC.</param>
        /// <param name="fileContentRepository">The file content repository.</param>
        /// <param name="mapper">The mapper.</param>
        /// <param name="unitOfWork">The unit of work.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="webHostEnvironment">The web host environment.</param>
        /// <exception cref="ArgumentNullException">
        /// permissionSvc
        /// or
        /// fileContentRepository
        /// or
        /// mapper
        /// or
        /// unitOfWork
        /// or
        /// logger
        /// or
        /// webHostEnvironment
        /// </exception>
        public FileContentSvc(IPermissionSvc permissionSvc,
            IFileContentRepository fileContentRepository,
            IMapper mapper,
            IUnitOfWork unitOfWork,
            Microsoft.Extensions.Logging.ILogger<FileContentSvc> logger,
            IWebHostEnvironment webHostEnvironment) : base(logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(fileContentRepository, nameof(fileContentRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));
            EnsureArg.IsNotNull(webHostEnvironment, nameof(webHostEnvironment));

            _permissionSvc = permissionSvc;
            _fileContentRepository = fileContentRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        ///     Gets file contents.
        /// </summary>
        /// <param name="queryResource">The query resource.</param>
        /// <returns>
        ///     The mapped result of the <see cref="FileContentQueryResultResource" /> class.
        /// </returns>
        /// <exception cref="PortalApiException"></exception>
        public async Task<FileContentQueryResultResource?> GetFileContentAsync(
            FileContentQueryResource queryResource)
        {
            return await Invoke(async () => await GetAsync(queryResource),
                Resources.GetFileContentError);
        }

        private async Task<FileContentQueryResultResource> GetAsync(
            FileContentQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            // The resource becomes a domain query so the repository never sees API types, and its
            // result is mapped back the same way below.
            var query = _mapper.Map<FileContentQueryResource, FileContentQuery>(queryResource);
            var queryResult = await _fileContentRepository.GetFileContentAsync(query);

            return _mapper.Map<FileContentQueryResult, FileContentQueryResultResource>(queryResult);
        }

        /// <summary>
        /// Gets the file content.
        /// </summary>
        /// <param name="fileContentId">The file content identifier.</param>
        /// <returns></returns>
        /// <exception cref="PortalApiException"></exception>
        public async Task<ResultResource<FileContentResource>?> DownloadFileContentAsync(
            int fileContentId)
        {
            return await Invoke(async () => await DownloadAsync(fileContentId),
                Resources.DownloadFileContentError);
        }

        private async Task<ResultResource<FileContentResource>> DownloadAsync(
            int fileContentId)
        {
            // Ids of zero or less are rejected here, before the repository is called.
            EnsureArg.IsGt(fileContentId, 0, nameof(fileContentId));

            var result = await _fileContentRepository.DownloadFileContentAsync(fileContentId);
            return _mapper.Map<Result<FileContent>, ResultResource<FileContentResource>>(result);
        }

        /// <summary>
        /// Updates the specified file content asynchronous.
        /// </summary>
        /// <param name="fileContentId">The file content identifier.</param>
        /// <param name="updateFileContentResource">The update file content resource.</param>
        /// <returns></returns>
        /// <exception cref="PortalApiException"></exception>
        public async Task<ResultResource<FileContentInfoResource>?> UpdateFileContentAsync(
            int fileContentId, UpdateFileContentResource updateFileContentResource)
        {
            // UpdateAsync is also public, so it can be called without this wrapper; its
            // exceptions, such as ResourceForbiddenException, then reach the caller directly.
            return await Invoke(async () =>
                    await UpdateAsync(fileContentId, updateFileContentResource),
                Resources.UpdateFileContentError);
        }

        /// <inheritdoc />
        public async Task<ResultResource<FileContentInfoResource>> UpdateAsync(int fileContentId,
            UpdateFileContentResource updateFileContentResource)
        {
            EnsureArg.IsGt(fileContentId, 0, nameof(fileContentId));
            EnsureArg.IsNotNull(updateFileContentResource, nameof(updateFileContentResource));

            // Only administrators and developers may update; anyone else gets
            // ResourceForbiddenException naming the FileContent type, before the record is even
            // loaded.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(
                    Resources.ResourceForbiddenForType,
                    nameof(FileContent)));
            }

            // The whole record, with its bytes: the update writes every column.
            var result = await _fileContentRepository.DownloadFileContentAsync(fileContentId);
            // The setter mutates this loaded entity in place, so after SetModifiedFields the same
            // object carries the new values that get saved.
            var fileContent = result.Resource;
            var fileContentSetter = new UpdateFileContentSetter(fileContent);
            // True when at least one of file name, content type or content was supplied and
            // differed from the stored value.
            var updated = fileContentSetter.SetModifiedFields(updateFileContentResource);
            if (updated)
            {
                // Saving and committing happen first, so if the development file rewrite below
                // throws, the record is already stored.
                var updatedFileContent = await UpdateFileContentAsync(fileContent);
                if (_webHostEnvironment.IsDevelopment())
                {
                    await UpdateDevEnvFileContent(fileContent);
                }

                var fileContentResult = new Result<FileContent>(updatedFileContent);
                return _mapper
                    .Map<Result<FileContent>,
                        ResultResource<FileContentInfoResource>>(fileContentResult);
            }

            // Nothing differed, so no write or commit happens and the loaded record is returned as
            // it was.
            var unchangedFileContent = new Result<FileContent>(fileContent);
            return _mapper
                .Map<Result<FileContent>,
                    ResultResource<FileContentInfoResource>>(unchangedFileContent);
        }

        private async Task<FileContent> UpdateFileContentAsync(FileContent fileContent)
        {
            try
            {
                // The repository call and the commit both sit inside the try, so a
                // DbUpdateException from either becomes a PortalApiException.
                var updatedFileContent = _fileContentRepository.UpdateFileContent(fileContent);
                await _unitOfWork.CompleteAsync();

                return updatedFileContent;
            }
            catch (DbUpdateException ex)
            {
                var actionName = nameof(UpdateFileContentAsync);
                // Combines the method name, the exception message and the inner exception's
                // message; with no inner exception that last part is empty.
                var message = $@"{actionName} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }

        // Workaround: a changed logo needs a rebuild of the client application to be picked up from index.html on production
        private async Task UpdateDevEnvFileContent(FileContent fileContent)
        {
            // logo name e.g. logo1, logo2, logo3...
#pragma warning disable CA1310
            if (fileContent.Name.StartsWith("logo", StringComparison.OrdinalIgnoreCase))
#pragma warning restore CA1310
            {
                // load html document
                HtmlDocument indexHtmlDoc =
                    await LoadHtmlDocumentAsync("../automation-portal-client/index_dev.html");
                // index_dev.html must contain an element with id Logo, because GetElementbyId
                // returns null when it is absent and the InnerHtml assignment below would then
                // throw.
                HtmlAgilityPack.HtmlNode logoElement = indexHtmlDoc.GetElementbyId("Logo");
                // All logo records are reloaded, not just the updated one, so the script lists
                // every stored logo.
                var logoList = await DownloadLogos();
                // The Logo element's whole inner HTML is replaced by a single statement, for
                // example window.logo = {"logo1":{...}}; keyed by record name.
                string logoScript = $"window.logo = {Serialize(logoList)};";
                logoElement.InnerHtml = logoScript;

                // replace index.html with modified content
                await File.WriteAllTextAsync("../automation-portal-client/index_dev.html",
                    indexHtmlDoc.DocumentNode.OuterHtml);

                // copy image files to public/logo folder in client project
                if (!Directory.Exists("../automation-portal-client/public/logo"))
                {
                    // Without the client's public/logo folder the image copy is skipped, but
                    // index_dev.html has already been rewritten above.
                    return;
                }

                // Made absolute so it can be prefix-compared with each file's normalised full
                // path.
                string logoFolder = Path.GetFullPath("../automation-portal-client/public/logo");
                var tasks = new List<Task>();
                foreach (var logo in logoList)
                {
                    // GetFullPath collapses segments such as .., so a FileName of ../x.png under
                    // /app/public/logo resolves to /app/public/x.png.
                    string filePath =
                        Path.GetFullPath(Path.Combine(logoFolder, logo.FileName));
                    // Paths resolving outside the logo folder are skipped without error; the
                    // ../x.png example above fails the prefix check and is not written.
                    if (!IsInsideFolder(filePath, logoFolder))
                    {
                        continue;
                    }

                    // Each write is started here and awaited only after the loop, so the writes
                    // run concurrently.
                    tasks.Add(File.WriteAllBytesAsync(filePath, logo.Content));
                }

                foreach (var task in tasks)
                {
                    // Awaiting in list order means the first faulting write met ends the loop with
                    // its exception, and later tasks are left unawaited.
                    await task;
                }
            }
        }

        private async Task<IReadOnlyList<FileContent>> DownloadLogos()
        {
            // get list of logos
            var query = new FileContentQuery
            {
                Filter = new FileContentFilter
                {
                    Name = new StringFilter { StartsWith = "logo" }
                }
            };
            // Filters by the same logo name prefix that UpdateDevEnvFileContent checks.
            var result = await _fileContentRepository.GetFileContentAsync(query);
            var logoList = result.Items;

            // download contents of list of logos
            foreach (var logo in logoList)
            {
                // One download per logo, awaited one after another; its Content overwrites the
                // listed item's Content, so the returned list items are modified in place.
                var downloadedLogo = await _fileContentRepository.DownloadFileContentAsync(logo.Id);
                logo.Content = downloadedLogo.Resource.Content;
            }

            return logoList;
        }

        private static bool IsInsideFolder(string filePath, string folder)
        {
            // The appended separator stops a sibling such as /app/public/logo2 from passing as
            // inside /app/public/logo, and trimming first avoids a doubled separator when the
            // folder already ends with one.
            string basePath = Path.TrimEndingDirectorySeparator(folder) + Path.DirectorySeparatorChar;
            // Ordinal comparison, so the check is case-sensitive even on file systems that are
            // not.
            return filePath.StartsWith(basePath, StringComparison.Ordinal);
        }

        private static async Task<HtmlDocument> LoadHtmlDocumentAsync(string filePath)
        {
            var indexHtmlData = await File.ReadAllTextAsync(filePath);
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(indexHtmlData);
            return htmlDoc;
        }

        private static string Serialize(IEnumerable<FileContent> logoList)
        {
            // ToDictionary throws ArgumentException if two logos share a Name. Each value is the
            // whole FileContent, so its byte Content is serialised too, as a base64 string by
            // System.Text.Json.
            var nameContentMap =
                logoList.ToDictionary(logo => logo.Name, logo => logo);
            string serializedJson = JsonSerializer.Serialize(nameContentMap);
            return serializedJson;
        }
    }
}
