/*
 * Adds a Text property to the fields inherited from WikiItemResource.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WikiItemDetailsResource : WikiItemResource
    {
        public string Text { get; set; }
    }
}
