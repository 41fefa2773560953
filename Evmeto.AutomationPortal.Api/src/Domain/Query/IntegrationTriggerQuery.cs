/*
 * Defines the paged query models for integration triggers at three scopes. Each carries an
 * optional filter built on a shared abstract base of id, integration, integration type, request
 * state and active-flag filters, and the service and offering variants each add one id filter for
 * their scope.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class RootIntegrationTriggerQuery : LimitedQuery
    {
        public RootIntegrationTriggerFilter? Filter { get; set; }
    }

    public class ServiceIntegrationTriggerQuery : LimitedQuery
    {
        public ServiceIntegrationTriggerFilter? Filter { get; set; }
    }

    public class OfferingIntegrationTriggerQuery : LimitedQuery
    {
        public OfferingIntegrationTriggerFilter? Filter { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base, so root-level queries filter only on the shared fields.
    /// </summary>
    public class RootIntegrationTriggerFilter : IntegrationTriggerFilterBase
    {

    }

    public class ServiceIntegrationTriggerFilter : IntegrationTriggerFilterBase
    {
        public IdFilter? ServiceId { get; set; }
    }

    public class OfferingIntegrationTriggerFilter : IntegrationTriggerFilterBase
    {
        public IdFilter? OfferingId { get; set; }
    }

    public abstract class IntegrationTriggerFilterBase : AutoFilterer.Types.FilterBase
    {
        public IdFilter? Id { get; set; }
        public IdFilter? IntegrationId { get; set; }
        public IntegrationTypeFilter? IntegrationType { get; set; }
        public StringFilter? RequestState { get; set; }
        public BoolFilter? Active { get; set; }
    }
}
