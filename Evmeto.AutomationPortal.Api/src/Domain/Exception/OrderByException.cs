using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Raised for a sort on a field that cannot be sorted; services return its message and stack trace as the error.
/// </summary>
public class OrderByException : System.Exception
{
    public OrderByException(string message) : base(message)
    {
    }
}
