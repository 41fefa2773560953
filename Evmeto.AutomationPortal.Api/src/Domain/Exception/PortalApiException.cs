using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Raised by validators and services for a failed rule or save. It carries no HTTP status, so
/// the services' general catch turns it into an error message.
/// </summary>
public class PortalApiException : System.Exception
{
    public PortalApiException(string message) : base(message)
    {
    }
}
