/*
 * Runs a service call and turns any exception it throws into a result object instead of letting it
 * escape. Invoke awaits the delegate and returns its value; on failure it logs the exception, then
 * builds a TResult through Activator.CreateInstance. Five domain exceptions are caught before the
 * general Exception handler, so their handlers win. TResult must have public constructors matching
 * the arguments passed, either the exception or two strings, or building the result itself throws.
 */
using System;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service
{
    public abstract class SvcBase<TSvc>
    {
        protected SvcBase(ILogger<TSvc> logger)
        {
            Logger = logger;
        }

        protected ILogger<TSvc> Logger { get; }

        protected async Task<TResult> Invoke<TResult>(Func<Task<TResult>> invocation, string errorMessageFormat)
        {
            try
            {
                var result = await invocation();
                return result;
            }
            catch(OrderByException ex)
            {
                Logger.LogError(ex, "Order by error.");
                // Unlike the other domain exceptions, this one builds TResult from two strings,
                // the message and the stack trace, as the general case does.
                return (TResult)Activator.CreateInstance(typeof(TResult), ex.Message, ex.StackTrace);
            }
            catch(ResourceForbiddenException ex)
            {
                Logger.LogError(ex, "Resource forbidden.");
                return (TResult) Activator.CreateInstance(typeof(TResult), ex);
            }
            catch (ResourceNotFoundException ex)
            {
                Logger.LogError(ex, "Resource not found.");
                return (TResult) Activator.CreateInstance(typeof(TResult), ex);
            }
            catch (ConflictException ex)
            {
                Logger.LogError(ex, "Conflict found.");
                return (TResult)Activator.CreateInstance(typeof(TResult), ex);
            }
            catch (TokenExpiredException ex)
            {
                Logger.LogError(ex, "Token expired.");
                return (TResult)Activator.CreateInstance(typeof(TResult), ex);
            }
            catch(Exception ex)
            {
                // errorMessageFormat is a composite format whose {0} receives the exception
                // message; for example "Load failed: {0}" with "timeout" gives "Load failed:
                // timeout".
                var errorMessage = string.Format(errorMessageFormat, ex.Message);
                Logger.LogError(ex, errorMessage );
                return (TResult) Activator.CreateInstance(typeof(TResult), errorMessage, ex.StackTrace);
            }
        }
    }
}
