/*
 * Body holding markdown content as a title string and a text string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateOfferingMarkdownResource
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}
