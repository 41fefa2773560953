/*
 * Payload-free response built on success, from error messages, or from an exception whose message,
 * stack trace and status code are copied.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource;

public class EmptyResultResource : BaseResponse
{
    public EmptyResultResource()
    {
    }

    public EmptyResultResource(string errorMessage, string stackTrace)
        : base(errorMessage, stackTrace)
    {
    }

    public EmptyResultResource(IEnumerable<string> errorMessages, string stackTrace)
        : base(errorMessages, stackTrace)
    {
    }

    public EmptyResultResource(HttpException exception)
        : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
    {
    }

    /// <summary>
    /// Only this overload sets TokenExpired, and it takes the exception's message list rather than
    /// its Message.
    /// </summary>
    public EmptyResultResource(TokenExpiredException exception)
        : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
    {
        TokenExpired = true;
    }
}
