/*
 * Applies changes to one list object held for the setter's lifetime. Each setter reports whether
 * it changed anything, and Updated is refreshed only on a real change. SetDeleted and
 * SetModifiedFields are independent and may be called in either order.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.List;

/// <summary>
/// Applies a partial update to a list; a null field in the resource means "leave unchanged". The
/// list's values are handled by the caller.
/// </summary>
public class UpdateListSetter
{
    private readonly Common.Domain.Model.List _list;

    public UpdateListSetter(Common.Domain.Model.List list)
    {
        EnsureArg.IsNotNull(list, nameof(list));

        _list = list;
    }

    public bool SetDeleted(bool deleted)
    {
        // Setting the same flag again does nothing and leaves Updated as it was.
        if (_list.Deleted == deleted)
        {
            return false;
        }

        _list.Deleted = deleted;
        _list.Updated = DateTime.UtcNow;

        return true;
    }

    public bool SetModifiedFields(UpdateListResource updateList)
    {
        EnsureArg.IsNotNull(updateList, nameof(updateList));

        var changed = false;

        // Both fields are tried on every call. For example, Name null and Description "x" leave
        // the name alone, set the description and return true.
        changed |= SetName(updateList.Name);
        changed |= SetDescription(updateList.Description);

        if (changed)
        {
            _list.Updated = DateTime.UtcNow;
        }

        return changed;
    }

    private bool SetName(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        // The check uses the input as sent, before trimming; only the stored value is trimmed.
        if (newValue.Equals(_list.Name, StringComparison.Ordinal))
        {
            return false;
        }

        _list.Name = newValue.Trim();
        return true;
    }

    private bool SetDescription(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_list.Description, StringComparison.Ordinal))
        {
            return false;
        }

        _list.Description = newValue.Trim();
        return true;
    }
}
