/*
 * Wraps a single repository resource returned from a read or write.
 */
namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public class Result<T>
    {
        public Result(T resource)
        {
            Resource = resource;
        }

        public T Resource { get; }
    }
}
