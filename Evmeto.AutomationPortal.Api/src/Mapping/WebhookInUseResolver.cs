/*
 * Marks a webhook integration as in use when it is the root link or is linked to any service or
 * offering.
 */
using System.Linq;
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class WebhookInUseResolver : IValueResolver<WebhookIntegration, object, bool>
{
    public bool Resolve(WebhookIntegration source, object destination, bool destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        var inUse = false;

        // A null link collection makes the null-conditional Any() not equal true, so it counts as
        // having no links.
        if (source.RootLink || source.ServiceLinks?.Any() == true || source.OfferingLinks?.Any() == true)
        {
            return true;
        }

        return inUse;
    }
}
