/*
 * Holds the outcome shared by API responses. The parameterless constructor reports success with an
 * empty stack trace and status OK. Each error constructor sets Success to false, adds one message
 * or a sequence of messages, and uses BadRequest unless a status code is given.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Resource;

public abstract class BaseResponse
{
    protected BaseResponse()
    {
        Success = true;
        StackTrace = string.Empty;
        HttpErrorCode = HttpStatusCode.OK;
    }

    protected BaseResponse(string errorMessage, string stackTrace)
    {
        Success = false;
        ErrorMessages.Add(errorMessage);
        StackTrace = stackTrace;
        HttpErrorCode = HttpStatusCode.BadRequest;
    }

    protected BaseResponse(IEnumerable<string> errorMessages, string stackTrace)
    {
        Success = false;
        ErrorMessages.AddRange(errorMessages);
        StackTrace = stackTrace;
        HttpErrorCode = HttpStatusCode.BadRequest;
    }

    protected BaseResponse(string errorMessage, string stackTrace, HttpStatusCode httpErrorCode)
    {
        Success = false;
        ErrorMessages.Add(errorMessage);
        StackTrace = stackTrace;
        HttpErrorCode = httpErrorCode;
    }

    protected BaseResponse(IEnumerable<string> errorMessages, string stackTrace, HttpStatusCode httpErrorCode)
    {
        Success = false;
        ErrorMessages.AddRange(errorMessages);
        StackTrace = stackTrace;
        HttpErrorCode = httpErrorCode;
    }

    public bool Success { get; set; }
    /// <summary>
    /// Only Success reaches JSON output; the serializer skips the flag, status code, stack trace
    /// and messages below.
    /// </summary>
    [JsonIgnore] public bool TokenExpired { get; set; }
    [JsonIgnore] public HttpStatusCode HttpErrorCode { get; set; }
    [JsonIgnore] public string StackTrace { get; set; }
    /// <summary>
    /// Initialized before any constructor body runs, so Add and AddRange can be used at once;
    /// AddRange throws on a null sequence.
    /// </summary>
    [JsonIgnore] public List<string> ErrorMessages { get; set; } = [];
}
