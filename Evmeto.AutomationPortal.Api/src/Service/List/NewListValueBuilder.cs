using AutoMapper;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.List;

/// <summary>
/// Builds a new list value at the given position, stamped with the creation time.
/// </summary>
public class NewListValueBuilder
{
    private readonly IMapper _mapper;

    public NewListValueBuilder(IMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// A value added on its own to list listId; order is its position in the list.
    /// </summary>
    public Common.Domain.Model.ListValue BuildListValueForCreate(int listId, int order, NewListValueResource listValueResource)
    {
        var listValue = _mapper.Map<NewListValueResource, Common.Domain.Model.ListValue>(listValueResource);
        listValue.ListId = listId;
        return Stamp(listValue, order);
    }

    /// <summary>
    /// A value added within a list update; the list id is the one the resource carries.
    /// </summary>
    public Common.Domain.Model.ListValue BuildListValueForCreate(int order, ListValueResource listValueResource)
    {
        var listValue = _mapper.Map<ListValueResource, Common.Domain.Model.ListValue>(listValueResource);
        return Stamp(listValue, order);
    }

    private static Common.Domain.Model.ListValue Stamp(Common.Domain.Model.ListValue listValue, int order)
    {
        var now = DateTime.UtcNow;
        listValue.Order = order;
        listValue.Created = now;
        listValue.Updated = now;
        listValue.Deleted = false;
        return listValue;
    }
}
