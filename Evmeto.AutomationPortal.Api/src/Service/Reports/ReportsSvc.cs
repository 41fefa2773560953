using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using AutoMapper;
using CsvHelper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Reports
{
    /// <summary>
    /// Request reports for administrators and reporting users, who both see every request: a page
    /// of requests, the request count per state, and every matching request as a zipped CSV file.
    /// </summary>
    public class ReportsSvc : SvcBase<ReportsSvc>, IReportsSvc
    {
        private const string CsvFileName = "requests.csv";
        private const string ZipFileName = "requests.zip";
        private static readonly PropertyInfo[] ReportColumns = typeof(RequestReportResource).GetProperties();

        private readonly IPermissionSvc _permissionSvc;
        private readonly IRequestRepository _requestRepository;
        private readonly IRequestStatsRepository _requestStatsRepository;
        private readonly IMapper _mapper;

        public ReportsSvc(IPermissionSvc permissionSvc, IRequestRepository requestRepository,
            IRequestStatsRepository requestStatsRepository, IMapper mapper, ILogger<ReportsSvc> logger) : base(logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(requestRepository, nameof(requestRepository));
            EnsureArg.IsNotNull(requestStatsRepository, nameof(requestStatsRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _requestRepository = requestRepository;
            _requestStatsRepository = requestStatsRepository;
            _mapper = mapper;
        }

        public async Task<QueryResultResource<RequestReportResource>> GetRequestsAsync(RequestQueryResource queryResource)
        {
            return await Invoke(async () => await GetReportRequestsAsync(queryResource), Resources.ListRequestError);
        }

        public async Task<RequestStateStatsQueryResultResource> GetRequestStateStatsAsync(RequestStateStatsQueryResource queryResource)
        {
            return await Invoke(async () => await GetStateStatsAsync(queryResource), Resources.RequestStateStatsError);
        }

        public async Task<EmptyResultResource> WriteRequestsCsvAsync(RequestQueryResource queryResource, HttpResponse response)
        {
            return await Invoke(async () => await WriteCsvAsync(queryResource, response), Resources.ExportRequestsError);
        }

        private async Task<QueryResultResource<RequestReportResource>> GetReportRequestsAsync(RequestQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            var authorizationInfo = GetAuthorizationInfo();

            var query = _mapper.Map<RequestQueryResource, RequestQuery>(queryResource);
            var requests = await _requestRepository.GetRequestsAsync(query, authorizationInfo);

            return _mapper.Map<QueryResult<Common.Domain.Model.Request>, QueryResultResource<RequestReportResource>>(requests);
        }

        private async Task<RequestStateStatsQueryResultResource> GetStateStatsAsync(RequestStateStatsQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            var authorizationInfo = GetAuthorizationInfo();

            var query = _mapper.Map<RequestStateStatsQueryResource, RequestStateStatsQuery>(queryResource);
            var stateStats = await _requestStatsRepository.GetRequestStateStatsAsync(query, authorizationInfo);

            return _mapper.Map<RequestStateStatsQueryResult, RequestStateStatsQueryResultResource>(stateStats);
        }

        /// <summary>
        /// Reads every page the query selects (filter, sort and limit as given) into one CSV file,
        /// zips it, and only then writes the archive to the response, so a failure while reading
        /// still comes back as an error result rather than a broken download.
        /// </summary>
        private async Task<EmptyResultResource> WriteCsvAsync(RequestQueryResource queryResource, HttpResponse response)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            EnsureArg.IsNotNull(response, nameof(response));
            var authorizationInfo = GetAuthorizationInfo();

            var query = _mapper.Map<RequestQueryResource, RequestQuery>(queryResource);

            // The response body only takes asynchronous writes, and a zip archive finishes its
            // entries with synchronous ones, so the archive is built in memory first.
            using var archiveStream = new MemoryStream();
            using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                var entry = archive.CreateEntry(CsvFileName);
                await using var writer = new StreamWriter(entry.Open());
                await using var csv = CsvWriter.Create(writer, new CsvWriterOptions { FormatProvider = CultureInfo.InvariantCulture }, false);

                // One column per property of the report resource, the same shape the requests
                // report returns as JSON.
                foreach (var column in ReportColumns)
                {
                    csv.WriteField(column.Name);
                }
                await csv.EndRecordAsync();

                QueryResult<Common.Domain.Model.Request> page;
                do
                {
                    page = await _requestRepository.GetRequestsAsync(query, authorizationInfo);
                    var records = _mapper.Map<IReadOnlyList<Common.Domain.Model.Request>, List<RequestReportResource>>(page.Items);
                    foreach (var record in records)
                    {
                        foreach (var column in ReportColumns)
                        {
                            csv.WriteField(column.GetValue(record));
                        }
                        await csv.EndRecordAsync();
                    }

                    // The next page starts after the last request of this one.
                    query.AfterId = page.LastId;
                    query.BeforeId = null;
                    query.FirstPage = null;
                    query.LastPage = null;
                } while (page.HasNext && page.LastId != null);
            }

            response.ContentType = "application/zip";
            response.Headers.ContentDisposition = $"attachment; filename=\"{ZipFileName}\"";
            response.ContentLength = archiveStream.Length;

            archiveStream.Position = 0;
            await archiveStream.CopyToAsync(response.Body);

            return new EmptyResultResource();
        }

        /// <summary>
        /// Reports are for administrators and reporting users only; both see all requests.
        /// </summary>
        private AuthorizationInfo GetAuthorizationInfo()
        {
            var isAdministrator = _permissionSvc.IsAdministrator();
            var isReporter = _permissionSvc.IsReporter();

            if (!isAdministrator && !isReporter)
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(Common.Domain.Model.Request)));
            }

            return new AuthorizationInfo
            {
                CurrentUser = _permissionSvc.GetUserName(),
                CurrentUserIsAdmin = isAdministrator,
                CurrentUserIsReporter = isReporter
            };
        }
    }
}
