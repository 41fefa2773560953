/*
 * Body for updating one list value: the value and its description.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateListValueResource
    {
        public string Description { get; set; }

        public string Value { get; set; }
    }
}
