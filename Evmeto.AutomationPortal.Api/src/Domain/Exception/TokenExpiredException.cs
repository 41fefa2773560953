/*
 * Reports an expired token as HTTP 401 and can carry several messages in ErrorMessages, which
 * starts empty and is filled by the single-message constructor and by both list constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Evmeto.AutomationPortal.Api.Domain.Exception;

public class TokenExpiredException : HttpException
{
    public List<string> ErrorMessages { get; set; } = new();

    public TokenExpiredException()
    {
        HttpErrorCode = HttpStatusCode.Unauthorized;
    }

    public TokenExpiredException(string message) : base(message)
    {
        HttpErrorCode = HttpStatusCode.Unauthorized;
        ErrorMessages.Add(message);
    }

    public TokenExpiredException(string message, System.Exception inner) : base(message, inner)
    {
        HttpErrorCode = HttpStatusCode.Unauthorized;
    }

    /// <summary>
    /// The base message is the list's first entry: ["a","b"] gives message "a" and ErrorMessages
    /// ["a","b"], while an empty list passes null to the base constructor.
    /// </summary>
    public TokenExpiredException(IList<string> errorMessages) : base(errorMessages.FirstOrDefault())
    {
        HttpErrorCode = HttpStatusCode.Unauthorized;
        ErrorMessages.AddRange(errorMessages);
    }

    public TokenExpiredException(IList<string> errorMessages, System.Exception inner) : base(
        errorMessages.FirstOrDefault(), inner)
    {
        HttpErrorCode = HttpStatusCode.Unauthorized;
        ErrorMessages.AddRange(errorMessages);
    }
}
