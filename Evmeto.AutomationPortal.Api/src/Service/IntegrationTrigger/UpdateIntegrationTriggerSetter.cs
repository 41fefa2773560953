/*
 * Applies a partial update to an integration trigger entity. Each nullable field of the update
 * resource is written only when it is present and differs from the stored value. Each setter
 * reports whether anything changed, so the caller can skip saving. The abstract base covers the
 * fields shared by all trigger kinds and validates request state and integration id through
 * IntegrationTriggerValidator. The root, service and offering subclasses add typed overloads that
 * run the base pass first and then handle their own id field, if they have one.
 */
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using EnsureThat;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger;

public abstract class UpdateIntegrationTriggerSetterBase
{
    private readonly IntegrationTriggerBase _trigger;
    /// <summary>
    /// Created per setter and used only for RequestState and IntegrationId; the other fields are
    /// assigned as given.
    /// </summary>
    private readonly IntegrationTriggerValidator _triggerValidator;

    protected UpdateIntegrationTriggerSetterBase(IntegrationTriggerBase trigger)
    {
        EnsureArg.IsNotNull(trigger, nameof(trigger));

        _trigger = trigger;
        _triggerValidator = new IntegrationTriggerValidator();
    }

    /// <summary>
    /// Sets all settable fields from <paramref name="updateResource"/>
    /// </summary>
    /// <returns>TRUE if any value changed, FALSE otherwise</returns>
    public bool SetModifiedFields(UpdateIntegrationTriggerResourceBase updateResource)
    {
        EnsureArg.IsNotNull(updateResource, nameof(updateResource));

        bool anyNewValue = false;

        // Unlike ||, bool |= does not short-circuit, so every setter runs; for example, an
        // unchanged IntegrationId with a changed Active gives false, false, false, true, which
        // yields true.
        anyNewValue |= SetIntegrationId(updateResource.IntegrationId);
        anyNewValue |= SetIntegrationType(updateResource.IntegrationType);
        anyNewValue |= SetRequestState(updateResource.RequestState);
        anyNewValue |= SetActive(updateResource.Active);

        return anyNewValue;
    }

    private bool SetRequestState(string? newValue)
    {
        // Null means the field is absent from the update and leaves the stored value as it is.
        if (newValue == null)
        {
            return false;
        }

        // The comparison is ordinal, so it is case-sensitive and uses the untrimmed input; "abc "
        // against a stored "abc" counts as a change and stores "abc".
        if (String.Equals(newValue, _trigger.RequestState, StringComparison.Ordinal))
        {
            return false;
        }
        // If validation throws, IntegrationId and IntegrationType may already have been changed on
        // the entity during this pass.
        _trigger.RequestState = _triggerValidator.ValidateRequestState(newValue.Trim());
        return true;
    }

    private bool SetIntegrationId(int? newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue == _trigger.IntegrationId)
        {
            return false;
        }
        // Only a different, non-null id is validated; whatever the validator returns is what is
        // stored.
        _trigger.IntegrationId = _triggerValidator.ValidateIntegrationId(newValue.Value);
        return true;
    }

    private bool SetActive(bool? newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue == _trigger.Active)
        {
            return false;
        }
        // Active is assigned directly, with no validator call.
        _trigger.Active = newValue.Value;
        return true;
    }

    private bool SetIntegrationType(IntegrationType? newValue)
    {
        if (newValue is null)
        {
            return false;
        }
        if (newValue == _trigger.IntegrationType)
        {
            return false;
        }
        // IntegrationType is assigned directly, with no validator call.
        _trigger.IntegrationType = newValue.Value;
        return true;
    }
}

public class UpdateRootIntegrationTriggerSetter : UpdateIntegrationTriggerSetterBase
{
    public UpdateRootIntegrationTriggerSetter(RootIntegrationTrigger trigger)
        : base(trigger)
    {
    }

    /// <summary>
    /// The cast selects the base overload; without it, overload resolution would pick this method
    /// again and it would recurse.
    /// </summary>
    public bool SetModifiedFields(UpdateRootIntegrationTriggerResource updateResource)
    {
        // No additional fields for root triggers
        return SetModifiedFields((UpdateIntegrationTriggerResourceBase)updateResource);
    }
}

public class UpdateServiceIntegrationTriggerSetter : UpdateIntegrationTriggerSetterBase
{
    /// <summary>
    /// This is a typed reference to the same entity the base holds, needed because the base field
    /// is private and typed as IntegrationTriggerBase.
    /// </summary>
    private readonly ServiceIntegrationTrigger _trigger;

    public UpdateServiceIntegrationTriggerSetter(ServiceIntegrationTrigger trigger)
        : base(trigger)
    {
        EnsureArg.IsNotNull(trigger, nameof(trigger));
        _trigger = trigger;
    }

    public bool SetModifiedFields(UpdateServiceIntegrationTriggerResource updateResource)
    {
        EnsureArg.IsNotNull(updateResource, nameof(updateResource));

        // The cast avoids calling this overload again, and it makes the shared fields apply before
        // ServiceId.
        bool anyNewValue = SetModifiedFields((UpdateIntegrationTriggerResourceBase)updateResource);

        anyNewValue |= SetServiceId(updateResource.ServiceId);

        return anyNewValue;
    }
    private bool SetServiceId(int? newValue)
    {
        if (newValue == null)
        {
            return false;
        }
        // For example, a stored ServiceId of 5 with an update of 5 returns false; an update of 7
        // stores 7 and returns true.
        if (newValue == _trigger.ServiceId)
        {
            return false;
        }
        _trigger.ServiceId = newValue.Value;
        return true;
    }
}

public class UpdateOfferingIntegrationTriggerSetter : UpdateIntegrationTriggerSetterBase
{
    /// <summary>
    /// This is a typed reference to the shared entity, so OfferingId can be read and written.
    /// </summary>
    private readonly OfferingIntegrationTrigger _trigger;

    public UpdateOfferingIntegrationTriggerSetter(OfferingIntegrationTrigger trigger)
        : base(trigger)
    {
        EnsureArg.IsNotNull(trigger, nameof(trigger));
        _trigger = trigger;
    }

    public bool SetModifiedFields(UpdateOfferingIntegrationTriggerResource updateResource)
    {
        EnsureArg.IsNotNull(updateResource, nameof(updateResource));

        // The shared fields are applied through the base overload first; the cast prevents this
        // overload from calling itself.
        bool anyNewValue = SetModifiedFields((UpdateIntegrationTriggerResourceBase)updateResource);

        // Set OfferingId
        anyNewValue |= SetOfferingId(updateResource.OfferingId);

        return anyNewValue;
    }
    private bool SetOfferingId(int? newValue)
    {
        if (newValue == null)
        {
            return false;
        }
        // The nullable-to-int comparison treats an equal value as no change, so OfferingId is
        // written only when it differs.
        if (newValue == _trigger.OfferingId)
        {
            return false;
        }
        _trigger.OfferingId = newValue.Value;
        return true;
    }
}
