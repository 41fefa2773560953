/*
 * Reports whether an offering has markdown attached, judged only by the markdown reference being
 * non-null and not by its text.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class OfferingHasMarkdownResolver : IValueResolver<Offering, object, bool>
{
    public bool Resolve(Offering source, object destination, bool destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        return source.OfferingMarkdown != null;
    }
}
