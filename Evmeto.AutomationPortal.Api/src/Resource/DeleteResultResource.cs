using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
/// On the error constructors, Id stays 0 and Deleted and Purged stay false. These fields mean
/// something only when Success is true.
/// </summary>
public class DeleteResultResource : BaseResponse
{
    public DeleteResultResource()
    {
    }

    public DeleteResultResource(string errorMessage, string stackTrace)
        : base(errorMessage, stackTrace)
    {
    }

    public DeleteResultResource(IEnumerable<string> errorMessages, string stackTrace)
        : base(errorMessages, stackTrace)
    {
    }

    /// <summary>
    /// Takes its status code from the exception rather than the BadRequest default.
    /// </summary>
    public DeleteResultResource(HttpException exception)
        : base(exception.Message, exception.StackTrace, exception.HttpErrorCode)
    {
    }

    public DeleteResultResource(TokenExpiredException exception)
        : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
    {
        // Set only here, so callers can tell an expired token apart from other failures.
        TokenExpired = true;
    }

    /// <summary>Gets or sets the ID of the deleted resource.</summary>
    public int Id { get; set; }

    /// <summary>Gets or sets a value indicating whether the resource was soft-deleted.</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets a value indicating whether the resource was hard-deleted (purged).</summary>
    public bool Purged { get; set; }
}
