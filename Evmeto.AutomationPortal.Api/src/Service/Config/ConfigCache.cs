using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Config;

/// <summary>
/// Holds the config settings for the life of its owner: they are read from the repository on first
/// use and kept, so one service instance sees one set of values.
/// </summary>
public class ConfigCache
{
    private readonly IConfigSettingsRepository _configSettingsRepository;
    private ConfigSettings? _configSettings;

    public ConfigCache(IConfigSettingsRepository configSettingsRepository)
    {
        EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
        _configSettingsRepository = configSettingsRepository;
    }

    public ConfigSettings ConfigSettings =>
        _configSettings ??= _configSettingsRepository.GetConfigSettings().GetAwaiter().GetResult().Resource;
}
