/*
 * Reads request history as request events and appends new history rows through the shared context.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public partial class RequestRepository : RepositoryBase, IRequestRepository
    {
        public RequestRepository(AppDbContext context) : base(context)
        {
        }

        public async Task<List<RequestEvent>> GetRequestHistoryAsync(DateTime createdAfter, IList<int> excludeIds, CancellationToken cancellationToken)
        {
            // The lower bound is inclusive, so rows created exactly at createdAfter come back
            // again; excludeIds drops those already handled. Example: cursor 10:02 with excludeIds
            // [7, 8] returns row 9 at 10:02 but not rows 7 or 8.
            Expression<Func<RequestHistory, bool>> filter = rh => rh.Created >= createdAfter && !excludeIds.Contains(rh.Id);

            var result = await GetRequestHistoryAsync(filter, cancellationToken);
            return result;
        }

        public async Task AddHistoryAsync(RequestHistory requestHistory)
        {
            await Context.RequestHistories.AddAsync(requestHistory);
            // Saves at once, so the row is stored by the time the call completes.
            await Context.SaveChangesAsync();
        }
    }
}
