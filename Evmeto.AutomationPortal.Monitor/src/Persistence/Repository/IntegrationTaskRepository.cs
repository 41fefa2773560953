/*
 * Reads, adds, reloads, updates and bulk-deletes integration tasks on one shared context; every
 * write saves immediately, so each call is its own unit of work.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public class IntegrationTaskRepository : RepositoryBase, IIntegrationTaskRepository
    {
        public IntegrationTaskRepository(AppDbContext context) : base(context)
        {
        }

        public async Task<Result<IntegrationTask>> GetAsync(int integrationTaskId)
        {
            var integrationTask =
                await Context.IntegrationTasks
                .SingleOrDefaultAsync(it => it.Id == integrationTaskId);

            // A missing id throws PortalMonitorException rather than returning an empty Result, so
            // callers need no null check.
            if (integrationTask == null)
            {
                throw new PortalMonitorException(string.Format(Resources.IntegrationTaskNotFound, integrationTaskId));
            }

            return new Result<IntegrationTask>(integrationTask);
        }

        public async Task<Result<IntegrationTask>> AddAsync(IntegrationTask integrationTask)
        {
            var added = await Context.IntegrationTasks.AddAsync(integrationTask);
            await Context.SaveChangesAsync();
            // added.Entity is the tracked instance, so values the database generates during
            // SaveChangesAsync are present on the returned object.
            return new Result<IntegrationTask>(added.Entity);
        }

        public async Task ReloadAsync(IntegrationTask integrationTask)
        {
            var entity = Context.Entry(integrationTask);
            // Overwrites the tracked entity's values with the current database row, discarding any
            // unsaved changes to it.
            await entity.ReloadAsync();
        }

        public async Task<int> RemoveUpdatedBefore(DateTime value)
        {
            var toRemove = Context.IntegrationTasks.Where(it => it.Updated < value);

            // Count runs one query; RemoveRange then enumerates the same filter again to load the
            // rows it deletes.
            var toRemoveCount = toRemove.Count();
            if (toRemoveCount <= 0)
            {
                return 0;
            }

            Context.IntegrationTasks.RemoveRange(toRemove);
            await Context.SaveChangesAsync();

            return toRemoveCount;
        }

        public IntegrationTask Update(IntegrationTask integrationTask)
        {
            var entry = Context.IntegrationTasks.Update(integrationTask);
            // Saves synchronously, unlike the other writes here, and returns the tracked entity.
            Context.SaveChanges();
            return entry.Entity;
        }
    }
}
