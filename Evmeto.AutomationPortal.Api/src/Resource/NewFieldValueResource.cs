/*
 * A named field value, with an optional Id and a Value typed as object.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFieldValueResource
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
