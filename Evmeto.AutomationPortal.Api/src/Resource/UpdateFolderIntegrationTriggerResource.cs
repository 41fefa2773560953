/*
 * Update bodies for integration triggers at four scopes. The abstract base holds an integration
 * id, an IntegrationType, a request state string and an active flag, all nullable so each may be
 * omitted. The root variant adds nothing, and the service, offering and folder variants each add a
 * nullable id for that scope.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class UpdateIntegrationTriggerResourceBase
    {
        public int? IntegrationId { get; set; }
        public IntegrationType? IntegrationType { get; set; }
        public string RequestState { get; set; }
        public bool? Active { get; set; }
    }

    public class UpdateRootIntegrationTriggerResource : UpdateIntegrationTriggerResourceBase
    {
    }

    public class UpdateServiceIntegrationTriggerResource : UpdateIntegrationTriggerResourceBase
    {
        public int? ServiceId { get; set; }
    }

    public class UpdateOfferingIntegrationTriggerResource : UpdateIntegrationTriggerResourceBase
    {
        public int? OfferingId { get; set; }
    }

    public class UpdateFolderIntegrationTriggerResource : UpdateIntegrationTriggerResourceBase
    {
        public int? FolderId { get; set; }
    }
}
