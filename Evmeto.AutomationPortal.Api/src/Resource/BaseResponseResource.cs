/*
 * Adds a typed payload to BaseResponse. The success constructors set Resource or leave it default.
 * Each error constructor passes messages and status to the matching base constructor and sets
 * Resource to default, which is null for reference types.
 */
using System.Net;

namespace Evmeto.AutomationPortal.Api.Resource;

public abstract class BaseResponseResource<T> : BaseResponse
{
    protected BaseResponseResource()
    {
    }

    /// <summary>
    /// The base parameterless constructor runs first, so this path gives Success true and status
    /// OK.
    /// </summary>
    protected BaseResponseResource(T resource)
    {
        Resource = resource;
    }

    protected BaseResponseResource(string errorMessage, string stackTrace)
        : base(errorMessage, stackTrace)
    {
        Resource = default;
    }

    protected BaseResponseResource(string errorMessage, string stackTrace, HttpStatusCode httpErrorCode)
        : base(errorMessage, stackTrace, httpErrorCode)
    {
        Resource = default;
    }

    protected BaseResponseResource(IEnumerable<string> errorMessages, string stackTrace)
        : base(errorMessages, stackTrace)
    {
        Resource = default;
    }

    protected BaseResponseResource(IEnumerable<string> errorMessages, string stackTrace, HttpStatusCode httpErrorCode)
        : base(errorMessages, stackTrace, httpErrorCode)
    {
        Resource = default;
    }

    public T Resource { get; set; }
}
