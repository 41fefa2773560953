using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.List;

/// <summary>
/// Turns a create request into a list owned by the calling user, with its values stamped and
/// numbered in request order.
/// </summary>
public class NewListBuilder
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IMapper _mapper;

    public NewListBuilder(IPermissionSvc permissionSvc, IMapper mapper)
    {
        _permissionSvc = permissionSvc;
        _mapper = mapper;
    }

    public Common.Domain.Model.List BuildListForCreate(NewListResource listResource)
    {
        // One timestamp, so Created and Updated match on the list and on each of its values.
        var now = DateTime.UtcNow;
        var list = _mapper.Map<NewListResource, Common.Domain.Model.List>(listResource);
        list.Created = now;
        list.Updated = now;
        list.Deleted = false;
        list.Owner = _permissionSvc.GetUserName();

        // Values are optional on create; as on update, position in the request decides the order.
        if (list.Values != null)
        {
            var order = 0;
            foreach (var listValue in list.Values)
            {
                listValue.Created = now;
                listValue.Updated = now;
                listValue.Order = order++;
            }
        }

        return list;
    }
}
