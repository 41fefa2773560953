/*
 * Records one user's favorite, pointing at a resource by its ID and a type name.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FavoriteResource
    {
        public int Id { get; set; }
        public int ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string User { get; set; }
    }
}
