/*
 * Request update body of four strings: state, state reason, message and runbook owner.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateRequestResource
    {
        public string State { get; set; }

        public string StateReason { get; set; }

        public string Message { get; set; }

        public string RunbookOwner { get; set; }
    }
}
