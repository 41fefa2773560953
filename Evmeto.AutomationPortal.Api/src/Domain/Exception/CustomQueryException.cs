/*
 * A plain exception carrying only a message, with no HTTP status attached.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class CustomQueryException : System.Exception
{

    public CustomQueryException(string message) : base(message)
    {
    }
}
