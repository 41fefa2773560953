/*
 * A user group with a string id, a display name and a description.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UserGroupResource
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }
}
