/*
 * Request body carrying a single integer Order value.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateFieldOrderResource
    {
        public int Order { get; set; }
    }
}
