/*
 * Plain data holder for a group's id, display name and description.
 */
namespace Evmeto.AutomationPortal.Api.Permission;

public class UserGroup
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }

    public UserGroup()
    {        
    }
}
