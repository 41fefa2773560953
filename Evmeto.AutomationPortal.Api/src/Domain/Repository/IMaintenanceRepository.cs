/*
 * Declares four synchronous purge operations: an unscoped Purge, requests only, one offering, or
 * one service.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;
using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;

public interface IMaintenanceRepository
{
  void Purge();

  void PurgeRequests();

  void PurgeOffering(Offering offering);

  /// <summary>
  /// Service here is the model type named by the alias above the interface.
  /// </summary>
  void PurgeService(Service service);
}
