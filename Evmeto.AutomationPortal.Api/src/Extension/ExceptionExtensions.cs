/*
 * Flattens an exception and its inner exceptions into one depth-first sequence, which the two
 * string methods filter by message and join with blank lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class ExceptionExtensions
    {
        /*
         * Swashbuckle overrides and throws an exception that does not translate directly,
         * this allows us to translate the inner swagger exception through to the end user
         * */
        public static IEnumerable<Exception> GetAllExceptions(this Exception exception)
        {
            yield return exception;

            // An AggregateException recurses through every entry of InnerExceptions instead of
            // InnerException, which holds only the first of them.
            if (exception is AggregateException aggrEx)
            {
                foreach (var e in aggrEx.InnerExceptions.SelectMany(e => GetAllExceptions(e)))
                {
                    yield return e;
                }
            }
            else if (exception.InnerException != null)
            {
                foreach (var e in GetAllExceptions(exception.InnerException))
                {
                    yield return e;
                }
            }
        }

        public static string GetExceptionMessage(this Exception exception)
        {
            // Exceptions with blank messages are dropped, so an outer "A" wrapping "B" yields A, a
            // blank line, then B.
            var exceptionMessageParts = exception.GetAllExceptions().Where(e => !string.IsNullOrWhiteSpace(e.Message))
                .Select(exceptionPart => exceptionPart.Message.Trim());
            var fullExceptionMessage = string.Join("\r\n\r\n", exceptionMessageParts);
            return fullExceptionMessage;
        }

        public static string GetExceptionStackTrace(this Exception exception)
        {
            // The message filter applies here too, so stack traces of blank-message exceptions are
            // left out, and a null stack trace becomes an empty segment.
            var exceptionMessageParts = exception.GetAllExceptions().Where(e => !string.IsNullOrWhiteSpace(e.Message))
                .Select(exceptionPart => exceptionPart.StackTrace?.Trim() ?? "");
            var fullExceptionMessage = string.Join("\r\n\r\n", exceptionMessageParts);
            return fullExceptionMessage;
        }
    }
}
