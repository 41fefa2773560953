/*
 * Names the one service whose triggers an export request targets.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportServiceTriggerQueryResource
    {
        public int ServiceId { get; set; }
    }
}
