/*
 * Wraps a single integer request count in an object for serialization.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportRequestsResource
    {
        public int RequestCount { get; set; }
    }
}
