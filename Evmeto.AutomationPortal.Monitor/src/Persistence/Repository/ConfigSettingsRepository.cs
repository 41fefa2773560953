/*
 * Reads the single configuration settings row through the shared database context and treats its
 * absence as an error.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Repository;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Monitor.Persistence.Repository
{
    public class ConfigSettingsRepository : RepositoryBase, IConfigSettingsRepository
    {
        public ConfigSettingsRepository(AppDbContext context) : base(context)
        {
        }

        public async Task<ConfigSettings> GetConfigSettingsAsync()
        {
            // Takes the first row with no ordering; when the table is empty the method throws
            // PortalMonitorException instead of returning null.
            var result = await Context.ConfigSettings.FirstOrDefaultAsync();
            if (result != null)
                return result;

            throw new PortalMonitorException(Resources.ConfigSettingsError);
        }
    }
}
