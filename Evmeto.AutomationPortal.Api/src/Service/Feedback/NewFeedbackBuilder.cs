using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Feedback;

/// <summary>
/// Turns submitted feedback into a record of the given user, stamped with the creation time.
/// </summary>
public class NewFeedbackBuilder
{
    private readonly IMapper _mapper;

    /// <summary>
    /// The controller's role check is the only one feedback takes, so the permission service is
    /// not consulted here.
    /// </summary>
    public NewFeedbackBuilder(IPermissionSvc permissionSvc, IMapper mapper)
    {
        _mapper = mapper;
    }

    public Common.Domain.Model.Feedback BuildFeedbackForCreate(NewFeedbackResource feedbackResource, string userId)
    {
        var feedback = _mapper.Map<NewFeedbackResource, Common.Domain.Model.Feedback>(feedbackResource);
        feedback.Created = DateTime.UtcNow;
        feedback.User = userId;

        return feedback;
    }
}
