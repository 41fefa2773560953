namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Kind of action a history entry records.
    /// </summary>
    public enum ActionType
    {
        Request,
        RequestHistory,
        Integration,

        // Other names: changes made by the portal itself, actions added by users, and entries
        // written by the monitor for integrations.
        System = Request,
        Action = RequestHistory,
        Internal = Integration
    }
}
