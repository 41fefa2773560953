/*
 * Maps a create request to a new service, stamps Created and Updated with one UTC time and clears
 * Deleted. It sets the owner to the calling user's name and returns what
 * ServiceValidator.ValidateNew gives back.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Service;

/// <summary>
/// Turns a create request into a service owned by the calling user, then validates it.
/// </summary>
public class NewServiceBuilder
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IMapper _mapper;

    public NewServiceBuilder(IPermissionSvc permissionSvc, IMapper mapper)
    {
        _permissionSvc = permissionSvc;
        _mapper = mapper;
    }

    public Common.Domain.Model.Service BuildServiceForCreate(NewServiceResource serviceResource)
    {
        // Read once, so that Created and Updated carry the same instant.
        var now = DateTime.UtcNow;
        var service = _mapper.Map<NewServiceResource, Common.Domain.Model.Service>(serviceResource);
        service.Created = now;
        service.Updated = now;
        service.Deleted = false;
        service.Owner = _permissionSvc.GetUserName();

        var validator = new ServiceValidator();
        return validator.ValidateNew(service);
    }
}
