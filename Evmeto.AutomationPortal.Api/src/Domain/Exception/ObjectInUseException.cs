using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Raised when an object still in use by others is deleted; it lands in the services' general
/// catch.
/// </summary>
public class ObjectInUseException : System.Exception
{
    public ObjectInUseException(string message) : base(message)
    {
    }
}
