using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    /// <summary>
    /// Turns a create request into the markdown of the given offering, then validates it. Markdown
    /// has no owner or timestamps, so the permission service is not consulted.
    /// </summary>
    public class NewOfferingMarkdownBuilder
    {
        private readonly IMapper _mapper;

        public NewOfferingMarkdownBuilder(IPermissionSvc permissionSvc, IMapper mapper)
        {
            _mapper = mapper;
        }

        public OfferingMarkdown BuildOfferingMarkdownForCreate(int offeringId, NewOfferingMarkdownResource markdownResource)
        {
            var markdown = _mapper.Map<NewOfferingMarkdownResource, OfferingMarkdown>(markdownResource);
            markdown.OfferingId = offeringId;

            var validator = new OfferingMarkdownValidator();
            validator.ValidateTitle(markdown.Title);
            validator.ValidateText(markdown.Text);

            return markdown;
        }
    }
}
