/*
 * New offering markdown entry with a title and text.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewOfferingMarkdownResource
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}
