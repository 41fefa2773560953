/*
 * Logo update payload with exactly the LogoResource fields. Its empty constructor adds nothing.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateLogoResource : LogoResource
    {
        public UpdateLogoResource()
        {
        }
    }
}
