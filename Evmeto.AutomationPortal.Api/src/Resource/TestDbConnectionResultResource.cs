/*
 * Carries the result of a database connection test, left blank by the parameterless constructor or
 * filled through the base class with error messages, a stack trace and, when built from an
 * exception, that exception's HTTP error code.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Test database connection requst result.
    /// </summary>
    public class TestDbConnectionResultResource : BaseResponse
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TestDbConnectionResultResource() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TestDbConnectionResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TestDbConnectionResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TestDbConnectionResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TestDbConnectionResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode)
        {
            // Of the constructors here, only this one sets the flag, so callers can tell an
            // expired token apart from other failures, which otherwise show only messages and a
            // code.
            TokenExpired = true;
        }
    }
}
