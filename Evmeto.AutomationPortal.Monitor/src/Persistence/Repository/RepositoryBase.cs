/*
 * Holds the database context handed in by each repository's constructor for use by derived
 * repositories.
 */
using Evmeto.AutomationPortal.Common.Persistence.Context;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public abstract class RepositoryBase
    {
        protected RepositoryBase(AppDbContext context)
        {
            Context = context;
        }

        protected AppDbContext Context { get; }
    }
}
