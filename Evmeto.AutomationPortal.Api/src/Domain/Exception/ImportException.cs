using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Raised when an import fails; it carries only the message of the original failure.
/// </summary>
public class ImportException : System.Exception
{
    public ImportException(string message) : base(message)
    {
    }
}
