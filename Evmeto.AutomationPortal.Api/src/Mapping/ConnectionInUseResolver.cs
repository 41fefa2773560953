/*
 * Marks a database connection as in use when any of its queries is not soft-deleted; a connection
 * whose query collection is null counts as unused.
 */
using System.Linq;
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class ConnectionInUseResolver : IValueResolver<DatabaseConnection, object, bool>
{
    public bool Resolve(DatabaseConnection source, object destination, bool destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        if (source.Queries != null)
        {
            return source.Queries.Any(q => q.Deleted == false);
        }
        else
        {
            return false;
        }
    }
}
