/*
 * Reads and updates configuration settings, and also updates the license and custom themes,
 * wrapping each result in ResultResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IConfigSettingsSvc
{
    Task<ResultResource<ConfigSettingsResource>> GetConfigSettingsAsync();
    Task<ResultResource<ConfigSettingsResource>> UpdateConfigSettingsAsync(UpdateConfigSettingsResource updateConfigSettingsResource);
    /// <summary>
    /// Returns the UpdateLicenseResource type it takes, not the settings resource.
    /// </summary>
    Task<ResultResource<UpdateLicenseResource>> UpdateLicenseAsync(UpdateLicenseResource updateUpdateLicenseResource);

    Task<ResultResource<UpdateCustomThemesResource>>
        UpdateCustomThemesAsync(UpdateCustomThemesResource updateCustomThemesResource);
}
