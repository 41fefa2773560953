/*
 * Applies changes to one list value. Each setter returns whether it changed something and stamps
 * Updated itself when it does. The two SetModifiedFields overloads apply the same rules, taking
 * the value and description either from an item in a list update or from a single-value update.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.List;

/// <summary>
/// Applies a partial update to one list value; a null value in the resource means "leave
/// unchanged".
/// </summary>
public class UpdateListValueSetter
{
    private readonly Common.Domain.Model.ListValue _listValue;

    public UpdateListValueSetter(Common.Domain.Model.ListValue listValue)
    {
        EnsureArg.IsNotNull(listValue, nameof(listValue));

        _listValue = listValue;
    }

    public bool SetDeleted(bool deleted)
    {
        if (_listValue.Deleted == deleted)
        {
            return false;
        }

        _listValue.Deleted = deleted;
        _listValue.Updated = DateTime.UtcNow;

        return true;
    }

    public bool SetOrder(int order)
    {
        // Order is compared exactly, so writing the same position again returns false and keeps
        // Updated.
        if (_listValue.Order == order)
        {
            return false;
        }

        _listValue.Order = order;
        _listValue.Updated = DateTime.UtcNow;

        return true;
    }

    /// <summary>
    /// A value sent within a list update.
    /// </summary>
    public bool SetModifiedFields(ListValueResource listValueResource)
    {
        EnsureArg.IsNotNull(listValueResource, nameof(listValueResource));

        // Single | rather than || so that the description is still applied when the value has
        // changed.
        return SetValue(listValueResource.Value) | SetDescription(listValueResource.Description);
    }

    public bool SetModifiedFields(UpdateListValueResource updateListValue)
    {
        EnsureArg.IsNotNull(updateListValue, nameof(updateListValue));

        return SetValue(updateListValue.Value) | SetDescription(updateListValue.Description);
    }

    private bool SetValue(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        // An empty string is not null, so it is stored and counts as a change; the comparison uses
        // the untrimmed input.
        if (newValue.Equals(_listValue.Value, StringComparison.Ordinal))
        {
            return false;
        }

        _listValue.Value = newValue.Trim();
        _listValue.Updated = DateTime.UtcNow;
        return true;
    }

    private bool SetDescription(string newValue)
    {
        // Same rule as SetValue: null leaves the description unchanged.
        if (newValue == null || newValue.Equals(_listValue.Description, StringComparison.Ordinal))
        {
            return false;
        }

        _listValue.Description = newValue.Trim();
        _listValue.Updated = DateTime.UtcNow;
        return true;
    }
}
