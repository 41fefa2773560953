namespace Evmeto.AutomationPortal.Api.Domain.Repository
{
    /// <summary>
    /// Container for the result of repository operations.
    /// </summary>
    public class Result<T>
    {
        /// <summary>
        /// The requested or created resource.
        /// </summary>
        public T Resource { get; private set; }
        
        public Result(T resource)
        {
            // Resource can be set only here, so a result never changes after construction.
            Resource = resource;
        }
    }
}
