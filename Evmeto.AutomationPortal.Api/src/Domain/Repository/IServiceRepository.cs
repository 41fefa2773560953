/*
 * Declares storage for services: full and active listings, fetch, add, reload, remove, update,
 * export of all, one or several services, and import with an owner.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;
using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;

public interface IServiceRepository
{
    Task<QueryResult<Service>> GetServicesAsync(ServiceQuery query);
    /// <summary>
    /// The active listing takes an IList of service ids in addition to the query.
    /// </summary>
    Task<QueryResult<Service>> GetActiveServicesAsync(ServiceQuery query, IList<int> serviceIds);
    Task<Result<Service>> GetServiceAsync(int serviceId);
    Task<Result<Service>> AddAsync(Service service);
    Task ReloadAsync(Service service);
    /// <summary>
    /// Service here is the model type named by the using alias, not another Service type in scope.
    /// </summary>
    void Remove(Service service);
    Service Update(Service service);
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportAsync(int serviceId);
    Task<Result<Export>> ExportAsync(int[] serviceIds);
    Task ImportAsync(ServiceImport importContent, string owner);
}
