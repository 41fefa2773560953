/*
 * Message-only exception deriving from System.Exception, with no HTTP status code of its own.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class FieldTypeException : System.Exception
{
    public FieldTypeException(string message) : base(message)
    {
    }
}
