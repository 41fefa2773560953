/*
 * Maps a create request to a new offering and stamps Created and Updated with one shared UTC time.
 * It marks the offering not deleted, sets the owner to the calling user's name, and returns what
 * OfferingValidator.ValidateNew gives back.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    /// <summary>
    /// Turns a create request into an offering owned by the calling user, then validates it.
    /// </summary>
    public class NewOfferingBuilder
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IMapper _mapper;

        public NewOfferingBuilder(IPermissionSvc permissionSvc, IMapper mapper)
        {
            _permissionSvc = permissionSvc;
            _mapper = mapper;
        }

        public Common.Domain.Model.Offering BuildOfferingForCreate(NewOfferingResource offeringResource)
        {
            var now = DateTime.UtcNow;
            var offering = _mapper.Map<NewOfferingResource, Common.Domain.Model.Offering>(offeringResource);
            offering.Created = now;
            offering.Updated = now;
            offering.Deleted = false;
            offering.Owner = _permissionSvc.GetUserName();

            // Validation comes last, so it sees the owner and timestamps as well as the mapped
            // fields.
            var validator = new OfferingValidator();
            return validator.ValidateNew(offering);
        }
    }
}
