/*
 * Marks a list as in use when any of its fields is not soft-deleted; a null field collection, like
 * an empty one, yields false.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class ListInUseResolver : IValueResolver<List, object, bool>
{
    public bool Resolve(List source, object destination, bool destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        if (source.Fields != null)
        {
            return source.Fields.Any(q => q.Deleted == false);
        }
        else
        {
            return false;
        }
    }
}
