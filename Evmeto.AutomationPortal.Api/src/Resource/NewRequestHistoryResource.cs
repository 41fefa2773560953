/*
 * Input naming a request and the action to record in its history.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewRequestHistoryResource
    {
        public int RequestId { get; set; }
        public string Action { get; set; }
    }
}
