/*
 * Markdown delete result with no payload beyond the BaseResponse outcome, built from messages or
 * from an exception.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource;

public class DeleteMarkdownResultResource : BaseResponse
{
    public DeleteMarkdownResultResource()
    {
    }

    public DeleteMarkdownResultResource(string errorMessage, string stackTrace)
        : base(errorMessage, stackTrace)
    {
    }

    public DeleteMarkdownResultResource(IEnumerable<string> errorMessages, string stackTrace)
        : base(errorMessages, stackTrace)
    {
    }

    public DeleteMarkdownResultResource(HttpException exception)
        : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
    {
    }

    /// <summary>
    /// Uses the exception's message list and status, and sets TokenExpired, which BaseResponse
    /// leaves out of JSON.
    /// </summary>
    public DeleteMarkdownResultResource(TokenExpiredException exception)
        : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
    {
        TokenExpired = true;
    }
}
