using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Wiki
{
    /// <summary>
    /// Turns a create request into a wiki item owned by the calling user, then validates it.
    /// </summary>
    public class NewWikiItemBuilder
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IMapper _mapper;

        public NewWikiItemBuilder(IPermissionSvc permissionSvc, IMapper mapper)
        {
            _permissionSvc = permissionSvc;
            _mapper = mapper;
        }

        public WikiItem BuildWikiItemForCreate(NewWikiItemResource wikiItemResource)
        {
            var now = DateTime.UtcNow;
            var wikiItem = _mapper.Map<NewWikiItemResource, WikiItem>(wikiItemResource);
            wikiItem.Created = now;
            wikiItem.Updated = now;
            wikiItem.Deleted = false;
            wikiItem.Owner = _permissionSvc.GetUserName();

            // Validation runs after stamping, so it checks the Owner that will be stored.
            var validator = new WikiItemValidator();
            return validator.ValidateNew(wikiItem);
        }
    }
}
