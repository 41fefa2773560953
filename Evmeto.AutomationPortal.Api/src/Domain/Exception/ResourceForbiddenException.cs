/*
 * Reports HTTP 403 Forbidden through HttpErrorCode, which each constructor sets on its own, so the
 * status holds whichever overload is used.
 */
using System;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class ResourceForbiddenException : HttpException
{
    public ResourceForbiddenException()
    {
        HttpErrorCode = HttpStatusCode.Forbidden;
    }

    public ResourceForbiddenException(string message) : base(message)
    {
        HttpErrorCode = HttpStatusCode.Forbidden;
    }

    public ResourceForbiddenException(string message, System.Exception inner) : base(message, inner)
    {
        HttpErrorCode = HttpStatusCode.Forbidden;
    }
}
