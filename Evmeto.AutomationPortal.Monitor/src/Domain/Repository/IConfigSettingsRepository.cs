/*
 * Contract for loading the shared ConfigSettings model asynchronously, with no parameters.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Repository
{
    public interface IConfigSettingsRepository
    {
        Task<ConfigSettings> GetConfigSettingsAsync();
    }
}
