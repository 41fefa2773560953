/*
 * Request to mark an item as a favorite, naming the item by its id and a type string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFavoriteResource
    {
        public int ResourceId { get; set; }

        public string ResourceType { get; set; }
    }
}
