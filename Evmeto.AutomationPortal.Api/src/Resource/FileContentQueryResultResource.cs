/*
 * Wraps a list of FileContentInfoResource items in BaseResponse for successful calls, while the
 * other constructors turn an error text, several messages or an exception into a failure response.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FileContentQueryResultResource : BaseResponse
    {
        public IReadOnlyList<FileContentInfoResource> Items { get; set; } = new List<FileContentInfoResource>();

        public FileContentQueryResultResource() : base() { }

        public FileContentQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public FileContentQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        public FileContentQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        /// <summary>
        /// Uses the exception's ErrorMessages collection rather than Message, then marks
        /// TokenExpired after BaseResponse has run.
        /// </summary>
        public FileContentQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
