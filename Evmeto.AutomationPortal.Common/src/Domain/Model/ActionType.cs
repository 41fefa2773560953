/*
 * Classifies what a RequestHistory entry's action concerns: a request, request history, or an
 * integration.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum ActionType
    {
        Request,
        RequestHistory,
        Integration
    }
}
