/*
 * Hands a history entry's action, description and user text to
 * ValidatorBase.ValidateStringFieldMaxLength, each keyed by the matching RequestHistory property
 * name, and returns that method's result.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request;

public class RequestHistoryValidator : ValidatorBase
{
    public string ValidateAction(string action) => ValidateStringFieldMaxLength<RequestHistory>(nameof(RequestHistory.Action), action);
    public string ValidateDescription(string description) => ValidateStringFieldMaxLength<RequestHistory>(nameof(RequestHistory.Description), description);
    public string ValidateUser(string user) => ValidateStringFieldMaxLength<RequestHistory>(nameof(RequestHistory.User), user);
}
