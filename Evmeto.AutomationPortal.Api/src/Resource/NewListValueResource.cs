/*
 * Payload for adding a list value: its text and description.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewListValueResource
    {
        public string Description { get; set; }

        public string Value { get; set; }
    }
}
