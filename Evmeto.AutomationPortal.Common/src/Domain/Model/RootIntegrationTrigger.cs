namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// A trigger that applies to requests of every service and offering.
    /// </summary>
    public class RootIntegrationTrigger : IntegrationTriggerBase
    {
    }
}
