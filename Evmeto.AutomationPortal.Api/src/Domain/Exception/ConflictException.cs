/*
 * Signals HTTP 409 Conflict; none of the three constructors chains to another, so each one sets
 * HttpErrorCode itself and every overload carries the code.
 */
using System;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class ConflictException : HttpException
{
    public ConflictException()
    {
        HttpErrorCode = HttpStatusCode.Conflict;
    }

    public ConflictException(string message) : base(message)
    {
        HttpErrorCode = HttpStatusCode.Conflict;
    }

    public ConflictException(string message, System.Exception inner) : base(message, inner)
    {
        HttpErrorCode = HttpStatusCode.Conflict;
    }
}
