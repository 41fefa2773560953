/*
 * Names the kinds of integration; Webhook is the only member.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum IntegrationType
    {
        Webhook
    }
}
