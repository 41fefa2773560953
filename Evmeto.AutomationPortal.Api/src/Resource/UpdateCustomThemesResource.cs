/*
 * Update body holding custom themes as one string, together with a nullable enable flag.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateCustomThemesResource
    {
        public string CustomThemes { get; set; }

        public bool? EnableCustomThemes { get; set; }
    }
}
