/*
 * Same shape as FieldTypeException: a message-only exception with no HTTP status.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class FieldValueException : System.Exception
{
    public FieldValueException(string message) : base(message)
    {
    }
}
