using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Api.Service.Offering;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Service;

/// <summary>
/// Turns a create request into a folder: an offering of type Folder at the top of the given
/// service, owned by the calling user.
/// </summary>
public class NewFolderBuilder
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IMapper _mapper;

    public NewFolderBuilder(IPermissionSvc permissionSvc, IMapper mapper)
    {
        _permissionSvc = permissionSvc;
        _mapper = mapper;
    }

    public Common.Domain.Model.Offering BuildFolderForCreate(int serviceId, NewFolderResource folderResource)
    {
        var now = DateTime.UtcNow;
        var folder = _mapper.Map<NewFolderResource, Common.Domain.Model.Offering>(folderResource);
        folder.ServiceId = serviceId;
        folder.OfferingType = OfferingType.Folder;
        folder.Created = now;
        folder.Updated = now;
        folder.Deleted = false;
        folder.Owner = _permissionSvc.GetUserName();

        // A folder carries only the fields the folder setter checks: name and description.
        var validator = new OfferingValidator();
        validator.ValidateName(folder.Name);
        validator.ValidateDescription(folder.Description);

        return folder;
    }
}
