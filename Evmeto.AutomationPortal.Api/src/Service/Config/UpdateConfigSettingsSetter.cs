using System;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using EnsureThat;

namespace Evmeto.AutomationPortal.Api.Service.Config;

/// <summary>
///     Sets settings for an <see cref="ConfigSettings" /> based on an <see cref="UpdateConfigSettingsResource" />
/// </summary>
public class UpdateConfigSettingsSetter
{
    private readonly ConfigSettings _configSettings;
    private readonly ConfigSettingsValidator _configSettingsValidator;

    /// <param name="configSettings">
    ///     <see cref="ConfigSettings" /> to update
    /// </param>
    /// <remarks>Throws an exception if <paramref name="configSettings" /> is null</remarks>
    public UpdateConfigSettingsSetter(ConfigSettings configSettings)
    {
        // Changes are written straight into this instance. This class never saves them, so
        // persisting the result is up to the caller.
        EnsureArg.IsNotNull(configSettings, nameof(configSettings));

        _configSettings = configSettings;
        // Each setter builds its own validator. The validator checks a trimmed value before it is
        // stored.
        _configSettingsValidator = new ConfigSettingsValidator();
    }

    /// <param name="updateLicense">
    ///     <see cref="UpdateLicenseResource" />
    /// </param>
    /// <returns>True if any fields were set, otherwise false</returns>
    public bool SetModifiedFields(UpdateLicenseResource updateLicense)
    {
        EnsureArg.IsNotNull(updateLicense, nameof(updateLicense));

        return SetLicense(updateLicense.License);
    }

    public bool SetModifiedFields(UpdateCustomThemesResource updateCustomThemes)
    {
        EnsureArg.IsNotNull(updateCustomThemes, nameof(updateCustomThemes));

        var settingsUpdated = false;
        // Uses "|=" rather than "||" so every setter runs even after an earlier one returns true.
        // With "||", the later fields would be skipped silently.
        settingsUpdated |= SetCustomThemes(updateCustomThemes.CustomThemes);
        settingsUpdated |= SetEnableCustomThemes(updateCustomThemes.EnableCustomThemes);

        return settingsUpdated;
    }

    /// <param name="updateConfigSettings">
    ///     <see cref="UpdateConfigSettingsResource" />
    /// </param>
    /// <returns>True if any fields were set, otherwise false</returns>
    public bool SetModifiedFields(UpdateConfigSettingsResource updateConfigSettings)
    {
        EnsureArg.IsNotNull(updateConfigSettings, nameof(updateConfigSettings));

        var settingsUpdated = false;

        // The setters run in this order against the shared instance. If a later validator throws,
        // the fields set before it stay changed in memory.
        settingsUpdated |= SetCurrencySymbol(updateConfigSettings.CurrencySymbol);
        settingsUpdated |= SetDashboardRefreshMin(updateConfigSettings.DashboardRefreshMin);
        settingsUpdated |= SetEnableRejectReason(updateConfigSettings.EnableRejectReason);
        settingsUpdated |= SetEnableWiki(updateConfigSettings.EnableWiki);
        settingsUpdated |= SetPortalDescription(updateConfigSettings.PortalDescription);
        settingsUpdated |= SetPortalName(updateConfigSettings.PortalName);
        settingsUpdated |= SetQueryTimeoutSec(updateConfigSettings.QueryTimeoutSec);
        settingsUpdated |= SetStayOnRequest(updateConfigSettings.StayOnRequest);
        settingsUpdated |= SetSupportLink(updateConfigSettings.SupportLink);
        settingsUpdated |= SetWikiName(updateConfigSettings.WikiName);
        settingsUpdated |= SetMaxRequestAttachmentMb(updateConfigSettings.MaxRequestAttachmentMb);
        settingsUpdated |= SetProxyUrl(updateConfigSettings.ProxyUrl);
        settingsUpdated |= SetProxyUsername(updateConfigSettings.ProxyUsername);
        settingsUpdated |= SetProxyPassword(updateConfigSettings.ProxyPassword);
        settingsUpdated |= SetProxyCredentialsDefault(updateConfigSettings.ProxyCredentialsDefault);
        settingsUpdated |= SetProxyBypassList(updateConfigSettings.ProxyBypassList);
        settingsUpdated |= SetOperatorGroup(updateConfigSettings.OperatorGroup);
        settingsUpdated |= SetDevGroup(updateConfigSettings.DevGroup);
        settingsUpdated |= SetReportingGroup(updateConfigSettings.ReportingGroup);

        return settingsUpdated;
    }

    /// <param name="newValue">New License of the portal</param>
    /// <returns>True if it was modified</returns>
    private bool SetLicense(string newValue)
    {
        // Null means the field was not supplied and stays as it is. An empty string is a real
        // value and goes on to the comparison.
        if (newValue is null)
        {
            return false;
        }

        // The untrimmed input is compared ordinally, so case counts. For example, "Portal "
        // against a stored "Portal" reports a change, yet "Portal" is what ends up stored.
        if (newValue.Equals(_configSettings.License, StringComparison.Ordinal))
        {
            return false;
        }

        // The field is assigned only after validation returns. If validation throws, the old value
        // stays and true is not returned.
        _configSettings.License = _configSettingsValidator.ValidateLicense(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New portal name</param>
    /// <returns>True if it was modified</returns>
    private bool SetPortalName(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.PortalName, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.PortalName = _configSettingsValidator.ValidatePortalName(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New portal description</param>
    /// <returns>True if it was modified</returns>
    private bool SetPortalDescription(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.PortalDescription, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.PortalDescription = _configSettingsValidator.ValidatePortalDescription(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New setting for stay on request</param>
    /// <returns>True if it was modified</returns>
    private bool SetStayOnRequest(bool? newValue)
    {
        // No value means the field was not supplied. False is a real value and can switch the
        // setting off.
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.StayOnRequest)
        {
            return false;
        }

        _configSettings.StayOnRequest = newValue.Value;

        return true;
    }

    /// <param name="newValue">New value of query timeout in seconds</param>
    /// <returns>True if it was modified</returns>
    private bool SetQueryTimeoutSec(int? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.QueryTimeoutSec)
        {
            return false;
        }

        // The range check is left to the validator. Only a value that differs from the stored one
        // reaches it.
        _configSettings.QueryTimeoutSec = _configSettingsValidator.ValidateQueryTimeoutSec(
            newValue.Value);

        return true;
    }

    /// <param name="newValue">New currency symbol</param>
    /// <returns>True if it was modified</returns>
    private bool SetCurrencySymbol(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.CurrencySymbol, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.CurrencySymbol = _configSettingsValidator.ValidateCurrencySymbol(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New wiki name</param>
    /// <returns>True if it was modified</returns>
    private bool SetWikiName(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.WikiName, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.WikiName = _configSettingsValidator.ValidateWikiName(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New setting for enable wiki</param>
    /// <returns>True if it was modified</returns>
    private bool SetEnableWiki(bool? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.EnableWiki)
        {
            return false;
        }

        _configSettings.EnableWiki = newValue.Value;

        return true;
    }

    /// <param name="newValue">New support link</param>
    /// <returns>True if it was modified</returns>
    private bool SetSupportLink(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.SupportLink, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.SupportLink = _configSettingsValidator.ValidateSupportLink(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New dashboard refresh interval in minutes</param>
    /// <returns>True if it was modified</returns>
    private bool SetDashboardRefreshMin(int? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.DashboardRefreshMin)
        {
            return false;
        }

        _configSettings.DashboardRefreshMin = _configSettingsValidator.ValidateDashboardRefreshMin(
            newValue.Value);

        return true;
    }

    /// <param name="newValue">New max request attachment size in MB</param>
    /// <returns>True if it was modified</returns>
    private bool SetMaxRequestAttachmentMb(int? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.MaxRequestAttachmentMb)
        {
            return false;
        }

        _configSettings.MaxRequestAttachmentMb = _configSettingsValidator.ValidateMaxRequestAttachmentMb(
            newValue.Value);

        return true;
    }

    /// <param name="newValue">New setting for enable reject reason</param>
    /// <returns>True if it was modified</returns>
    private bool SetEnableRejectReason(bool? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.EnableRejectReason)
        {
            return false;
        }

        _configSettings.EnableRejectReason = newValue.Value;

        return true;
    }

    /// <param name="newValue">New CustomThemes setting</param>
    /// <returns>True if it was modified</returns>
    private bool SetCustomThemes(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.CustomThemes, StringComparison.Ordinal))
        {
            return false;
        }

        // Stored trimmed without going through the validator, so any content is accepted.
        _configSettings.CustomThemes = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New setting for enable custom themes</param>
    /// <returns>True if it was modified</returns>
    private bool SetEnableCustomThemes(bool? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.EnableCustomThemes)
        {
            return false;
        }

        _configSettings.EnableCustomThemes = newValue.Value;

        return true;
    }

    /// <param name="newValue">New proxy URL</param>
    /// <returns>True if it was modified</returns>
    private bool SetProxyUrl(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.ProxyUrl, StringComparison.Ordinal))
        {
            return false;
        }

        // A stored null compared with an incoming "" counts as a change here, so "" is stored.
        _configSettings.ProxyUrl = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New proxy username</param>
    /// <returns>True if it was modified</returns>
    private bool SetProxyUsername(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.ProxyUsername, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.ProxyUsername = _configSettingsValidator.ValidateProxyUsername(
            newValue.Trim());

        return true;
    }

    /// <param name="newValue">New proxy password</param>
    /// <returns>True if it was modified</returns>
    private bool SetProxyPassword(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.ProxyPassword, StringComparison.Ordinal))
        {
            return false;
        }

        // Stored trimmed with no validation, and compared ordinally like the other text fields.
        _configSettings.ProxyPassword = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New setting for proxy credentials default</param>
    /// <returns>True if it was modified</returns>
    private bool SetProxyCredentialsDefault(bool? newValue)
    {
        if (!newValue.HasValue)
        {
            return false;
        }

        if (newValue == _configSettings.ProxyCredentialsDefault)
        {
            return false;
        }

        _configSettings.ProxyCredentialsDefault = newValue.Value;

        return true;
    }

    /// <param name="newValue">New proxy bypass list</param>
    /// <returns>True if it was modified</returns>
    private bool SetProxyBypassList(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        // A stored null is treated as "". Sending "" when nothing is set then reports no change
        // and leaves the stored value null.
        if (newValue.Equals(_configSettings.ProxyBypassList ?? string.Empty, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.ProxyBypassList = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New operator group</param>
    /// <returns>True if it was modified</returns>
    private bool SetOperatorGroup(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        // As with the bypass list, null and "" count as equal, so clearing a group that was never
        // set is not a change.
        if (newValue.Equals(_configSettings.OperatorGroup ?? string.Empty, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.OperatorGroup = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New dev group</param>
    /// <returns>True if it was modified</returns>
    private bool SetDevGroup(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.DevGroup ?? string.Empty, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.DevGroup = newValue.Trim();

        return true;
    }

    /// <param name="newValue">New reporting group</param>
    /// <returns>True if it was modified</returns>
    private bool SetReportingGroup(string newValue)
    {
        if (newValue is null)
        {
            return false;
        }

        if (newValue.Equals(_configSettings.ReportingGroup ?? string.Empty, StringComparison.Ordinal))
        {
            return false;
        }

        _configSettings.ReportingGroup = newValue.Trim();

        return true;
    }
}
