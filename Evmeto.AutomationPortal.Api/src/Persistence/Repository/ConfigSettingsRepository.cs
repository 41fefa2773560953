/*
 * Reads, updates and reloads the settings row through the Entity Framework context inherited from
 * RepositoryBase. GetConfigSettings takes the first row and wraps it in a Result, and throws a
 * not-found exception when the table is empty. Update only marks the entity as modified in the
 * context, so nothing reaches the database until the context is saved. ReloadAsync overwrites a
 * tracked entity's values with the current database values.
 */
using System;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;

using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    public class ConfigSettingsRepository : RepositoryBase, IConfigSettingsRepository
    {
        public ConfigSettingsRepository(
            AppDbContext context,
            IPaginationService paginationService,
            IModelSerializer modelSerializer)
            : base(context, paginationService, modelSerializer)
        {
        }

        public async Task<Result<ConfigSettings>> GetConfigSettings()
        {
            // With no OrderBy, this returns whichever row the database yields first, so the method
            // is only predictable when the table holds one row.
            var configSettings = await Context.ConfigSettings.FirstOrDefaultAsync();

            if (configSettings != null)
            {
                return new Result<ConfigSettings>(configSettings);
            }

            // The message is the ResourceNotFoundForType resource text with the type name,
            // ConfigSettings, filled into its placeholder.
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFoundForType, nameof(ConfigSettings)));
        }

        public ConfigSettings Update(ConfigSettings configSettings)
        {
            var entity = Context.ConfigSettings.Update(configSettings);

            return entity.Entity;
        }

        public async Task ReloadAsync(ConfigSettings updatedConfigSettings)
        {
            var entity = Context.Entry(updatedConfigSettings);

            await entity.ReloadAsync();
        }
    }
}
