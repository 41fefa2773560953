using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Raised when a permission cannot be determined, such as an unknown offering type or user name.
/// </summary>
public class PermissionException : System.Exception
{
    public PermissionException(string message) : base(message)
    {
    }
}
