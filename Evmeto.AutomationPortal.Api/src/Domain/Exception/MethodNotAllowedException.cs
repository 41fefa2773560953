/*
 * Marks an HTTP 405 Method Not Allowed error; because the constructors do not chain, each one,
 * with or without a message and inner exception, sets HttpErrorCode on its own.
 */
using System;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class MethodNotAllowedException : HttpException
{
    public MethodNotAllowedException()
    {
        HttpErrorCode = HttpStatusCode.MethodNotAllowed;
    }

    public MethodNotAllowedException(string message) : base(message)
    {
        HttpErrorCode = HttpStatusCode.MethodNotAllowed;
    }

    public MethodNotAllowedException(string message, System.Exception inner) : base(message, inner)
    {
        HttpErrorCode = HttpStatusCode.MethodNotAllowed;
    }
}
