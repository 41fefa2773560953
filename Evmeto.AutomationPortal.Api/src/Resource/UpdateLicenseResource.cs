/*
 * Request body carrying a license as a single string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateLicenseResource
    {
        public string License { get; set; }
    }
}
