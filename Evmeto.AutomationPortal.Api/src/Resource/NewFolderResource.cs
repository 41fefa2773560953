/*
 * Payload for creating a folder with a name, a description and activity flags.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFolderResource
    {
        public string Description { get; set; }

        public bool? MobileActive { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Active starts as true, so a new folder is active unless the request sets it to false.
        /// MobileActive stays null when it is not supplied.
        /// </summary>
        public bool Active { get; set; } = true;
    }
}
