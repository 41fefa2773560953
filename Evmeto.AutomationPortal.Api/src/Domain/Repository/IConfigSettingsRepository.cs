/*
 * Reads config settings as a Result, applies updates, and reloads an updated instance
 * asynchronously.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IConfigSettingsRepository
{
	Task<Result<ConfigSettings>> GetConfigSettings();
	ConfigSettings Update(ConfigSettings configSettings);

	Task ReloadAsync(ConfigSettings updatedConfigSettings);
}
