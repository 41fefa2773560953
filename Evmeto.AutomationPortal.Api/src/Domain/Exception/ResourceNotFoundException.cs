/*
 * Carries HTTP 404 Not Found; all three constructors assign HttpErrorCode directly, so a message
 * or inner exception never changes the status.
 */
using System;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class ResourceNotFoundException : HttpException
{
    public ResourceNotFoundException()
    {
        HttpErrorCode = HttpStatusCode.NotFound;
    }

    public ResourceNotFoundException(string message) : base(message)
    {
        HttpErrorCode = HttpStatusCode.NotFound;
    }

    public ResourceNotFoundException(string message, System.Exception inner) : base(message, inner)
    {
        HttpErrorCode = HttpStatusCode.NotFound;
    }
}
