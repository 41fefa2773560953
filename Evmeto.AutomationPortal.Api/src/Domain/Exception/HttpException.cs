using System;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

/// <summary>
/// Base of the exceptions that carry an HTTP status; the result resources read Message,
/// StackTrace and HttpErrorCode from it. Each derived type sets HttpErrorCode in its constructors.
/// </summary>
public class HttpException : System.Exception
{
    public HttpStatusCode HttpErrorCode { get; set; }

    public HttpException()
    {
    }

    public HttpException(string message) : base(message)
    {
    }

    public HttpException(string message, System.Exception inner) : base(message, inner)
    {
    }
}
