/*
 * Declares asynchronous operations on services and the folders beneath them: paged listing,
 * create, update, delete, offering listings per service or per folder, and export and import.
 * Folders are created under a service id but then read and updated by folder id alone.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IServiceSvc
{
    Task<QueryResultResource<ServiceResource>> GetServicesAsync(ServiceQueryResource queryResource);

    Task<ResultResource<ServiceResource>> GetServiceAsync(int serviceId);

    Task<QueryResultResource<OfferingResource>> GetServiceOfferings(int serviceId, OfferingQueryResource queryResource);

    Task<QueryResultResource<FolderResource>> GetServiceFolders(int serviceId, FolderQueryResource queryResource);
    Task<ResultResource<ServiceResource>> CreateServiceAsync(NewServiceResource newServiceResource);
    Task<ResultResource<ServiceResource>> UpdateServiceAsync(int serviceId, UpdateServiceResource updateServiceResource);
    Task<DeleteResultResource> DeleteServiceAsync(int serviceId, DeleteResource deleteResource);
    Task<ResultResource<FolderResource>> CreateFolderAsync(int serviceId, NewFolderResource newFolderResource);
    Task<ResultResource<FolderResource>> GetFolderAsync(int folderId);
    Task<ResultResource<FolderResource>> UpdateFolderAsync(int folderId, UpdateFolderResource updateFolderResource);

    Task<QueryResultResource<OfferingResource>> GetFolderOfferingsAsync(int folderId, OfferingQueryResource queryResource);

    /// <summary>
    /// ExportAsync is overloaded: one form exports what a query resource selects, the other a
    /// single service by id, and both return an ExportResource result.
    /// </summary>
    Task<ResultResource<ExportResource>> ExportAsync(ExportServiceQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int serviceId);
    /// <summary>
    /// Import returns an ImportResultResource rather than a ResultResource wrapper.
    /// </summary>
    Task<ImportResultResource> ImportAsync(ServiceImportResource importResource);
}
