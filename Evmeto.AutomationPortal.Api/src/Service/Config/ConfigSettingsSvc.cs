/*
 * Reads and updates the portal's config settings, which the repository returns as one record with
 * no key, and provides per-field checks for those settings. Each public method of
 * ConfigSettingsSvc passes a private worker and an error resource to the base Invoke. The update
 * workers share one sequence: null check, administrator check, load the current settings, apply
 * the request through UpdateConfigSettingsSetter, and persist only when the setter returns true.
 * Persisting goes through UpdateConfigSettingsAsync, which calls repository Update, then
 * unit-of-work commit, then reload. ConfigSettingsValidator returns each value unchanged when it
 * passes, so callers can assign the result directly.
 */
namespace Evmeto.AutomationPortal.Api.Service.Config
{
    /// <summary>External API interface for all related functions in <c>ConfigSettings</c>.</summary>
    public class ConfigSettingsSvc : SvcBase<global::Evmeto.AutomationPortal.Api.Service.Config.ConfigSettingsSvc>, global::Evmeto.AutomationPortal.Api.Domain.Service.IConfigSettingsSvc
    {
        /// <summary>
        /// Relative path, so File.ReadAllTextAsync and WriteAllTextAsync resolve it against the
        /// process's current working directory, not the content root. Only UpdateDevEnvThemes uses
        /// it.
        /// </summary>
        private const string DevIndexFilePath = "../automation-portal-client/index_dev.html";

        /// <summary>
        /// Every update worker asks this service whether the caller is an administrator before it
        /// reads any settings.
        /// </summary>
        private readonly global::Evmeto.AutomationPortal.Api.Domain.Permission.IPermissionSvc _permissionSvc;
        private readonly global::Evmeto.AutomationPortal.Api.Domain.Service.ILicenseSvc _licenseSvc;
        private readonly global::Evmeto.AutomationPortal.Api.Domain.Repository.IConfigSettingsRepository _configSettingsRepository;
        private readonly global::AutoMapper.IMapper _mapper;
        private readonly global::Evmeto.AutomationPortal.Api.Domain.Repository.IUnitOfWork _unitOfWork;
        private readonly global::Microsoft.AspNetCore.Hosting.IWebHostEnvironment _webHostEnvironment;
        private readonly global::Microsoft.Extensions.Configuration.IConfiguration _configuration;
        /// <summary>
        /// The license worker resets this validator before it does anything else.
        /// </summary>
        private readonly global::Evmeto.Management.Common.DotNet.Licensing.Validator.IPortalLicenseValidator _licenseValidator;

        /// <summary>
        /// The logger goes to the base constructor before this body runs, so the base receives it
        /// before the null check below. Any null argument throws before any field is assigned.
        /// </summary>
        public ConfigSettingsSvc(global::Evmeto.AutomationPortal.Api.Domain.Permission.IPermissionSvc permissionSvc, global::Evmeto.AutomationPortal.Api.Domain.Service.ILicenseSvc licenseSvc, global::Evmeto.AutomationPortal.Api.Domain.Repository.IConfigSettingsRepository configSettingsRepository, global::AutoMapper.IMapper mapper, global::Evmeto.AutomationPortal.Api.Domain.Repository.IUnitOfWork unitOfWork, global::Microsoft.Extensions.Logging.ILogger<global::Evmeto.AutomationPortal.Api.Service.Config.ConfigSettingsSvc> logger, global::Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment, global::Microsoft.Extensions.Configuration.IConfiguration configuration, global::Evmeto.Management.Common.DotNet.Licensing.Validator.IPortalLicenseValidator licenseValidator) : base(logger)
        {
            global::EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            global::EnsureThat.EnsureArg.IsNotNull(licenseSvc, nameof(licenseSvc));
            global::EnsureThat.EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
            global::EnsureThat.EnsureArg.IsNotNull(mapper, nameof(mapper));
            global::EnsureThat.EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            global::EnsureThat.EnsureArg.IsNotNull(logger, nameof(logger));
            global::EnsureThat.EnsureArg.IsNotNull(webHostEnvironment, nameof(webHostEnvironment));
            global::EnsureThat.EnsureArg.IsNotNull(configuration, nameof(configuration));
            global::EnsureThat.EnsureArg.IsNotNull(licenseValidator, nameof(licenseValidator));
            _permissionSvc = permissionSvc;
            _licenseSvc = licenseSvc;
            _configSettingsRepository = configSettingsRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _webHostEnvironment = webHostEnvironment;
            _configuration = configuration;
            _licenseValidator = licenseValidator;
        }

        /// <summary>Retrieve config settings. </summary>
        public async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>> GetConfigSettingsAsync()
        {
            return await Invoke<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>>(
                async () => await GetAsync(),
                Resources.GetConfigSettingsError);
        }

        /// <summary>
        /// The mapping converts the whole repository Result wrapper into a ResultResource, so what
        /// the response carries besides the settings depends on the AutoMapper profile for that
        /// pair of types.
        /// </summary>
        private async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>> GetAsync()
        {
            var result = await _configSettingsRepository.GetConfigSettings();
            return _mapper.Map<global::Evmeto.AutomationPortal.Api.Domain.Repository.Result<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>, global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>>(result);
        }

        /// <summary>Update system config settings for the portal. </summary>
        public async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>> UpdateConfigSettingsAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateConfigSettingsResource updateConfigSettingsResource)
        {
            return await Invoke<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>>(
                async () => await UpdateAsync(updateConfigSettingsResource),
                Resources.UpdateConfigSettingsError);
        }

        /// <summary>
        /// The null check comes first, so a null body gives an argument error even to
        /// non-administrators. The permission check comes next, so a rejected caller causes no
        /// database read.
        /// </summary>
        private async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>> UpdateAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateConfigSettingsResource updateConfigSettingsResource)
        {
            global::EnsureThat.EnsureArg.IsNotNull(updateConfigSettingsResource, nameof(updateConfigSettingsResource));

            if (!_permissionSvc.IsAdministrator())
            {
                throw new global::Evmeto.AutomationPortal.Api.Domain.Exception.ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "ConfigSettings"));
            }

            // The setter's target and the object later persisted are the same loaded instance, so
            // the setter's changes to it are what UpdateConfigSettingsAsync saves.
            var configSettings = (await _configSettingsRepository.GetConfigSettings()).Resource;
            var setter = new UpdateConfigSettingsSetter(configSettings);
            // SetModifiedFields returns a bool that decides whether anything is written. On false
            // there is no Update and no commit.
            if (setter.SetModifiedFields(updateConfigSettingsResource))
            {
                var updatedConfigSettings = await UpdateConfigSettingsAsync(configSettings);
                return _mapper.Map<global::Evmeto.AutomationPortal.Api.Domain.Repository.Result<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>, global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>>(
                    new global::Evmeto.AutomationPortal.Api.Domain.Repository.Result<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>(updatedConfigSettings));
            }

            // Nothing changed, so the loaded settings are wrapped in a new Result and mapped the
            // same way as on the saved path.
            return _mapper.Map<global::Evmeto.AutomationPortal.Api.Domain.Repository.Result<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>, global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.ConfigSettingsResource>>(
                new global::Evmeto.AutomationPortal.Api.Domain.Repository.Result<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>(configSettings));
        }

        /// <summary>Update portal license </summary>
        public async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource>> UpdateLicenseAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource updateLicenseResource)
        {
            return await Invoke<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource>>(
                async () => await UpdateAsync(updateLicenseResource),
                Resources.UpdateLicenseError);
        }

        /// <summary>
        /// Unlike the other workers, this one resets the license validator before the permission
        /// check, so the reset happens even when the caller is then rejected.
        /// </summary>
        private async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource>> UpdateAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource updateLicenseResource)
        {
            global::EnsureThat.EnsureArg.IsNotNull(updateLicenseResource, nameof(updateLicenseResource));
            _licenseValidator.Reset();

            if (!_permissionSvc.IsAdministrator())
            {
                throw new global::Evmeto.AutomationPortal.Api.Domain.Exception.ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "UpdateLicenseResource"));
            }

            // This is a static format check on the license text only. A badly formed license
            // throws LicensingException before the settings are loaded, so a format error never
            // reaches the database.
            if (!global::Evmeto.Management.Common.DotNet.Licensing.Validator.PortalLicenseValidator.IsValidFormat(updateLicenseResource.License))
            {
                throw new global::Evmeto.Management.Common.DotNet.Exception.LicensingException(Resources.LicenseInvalidFormat);
            }

            var configSettings = (await _configSettingsRepository.GetConfigSettings()).Resource;
            var setter = new UpdateConfigSettingsSetter(configSettings);
            if (setter.SetModifiedFields(updateLicenseResource))
            {
                var updatedConfigSettings = await UpdateConfigSettingsAsync(configSettings);
                // The response carries only the License value, not the rest of the settings.
                return new global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource>(
                    new global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource { License = updatedConfigSettings.License });
            }

            return new global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource>(
                new global::Evmeto.AutomationPortal.Api.Resource.UpdateLicenseResource { License = configSettings.License });
        }

        /// <summary>Update portal custom themes </summary>
        public async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource>> UpdateCustomThemesAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource updateCustomThemesResource)
        {
            return await Invoke<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource>>(
                async () => await UpdateAsync(updateCustomThemesResource),
                Resources.UpdateThemesError);
        }

        /// <summary>
        /// Same order as the other workers: null check, administrator check, load, set, and save
        /// only on change.
        /// </summary>
        private async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource>> UpdateAsync(global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource updateCustomThemesResource)
        {
            global::EnsureThat.EnsureArg.IsNotNull(updateCustomThemesResource, nameof(updateCustomThemesResource));

            if (!_permissionSvc.IsAdministrator())
            {
                throw new global::Evmeto.AutomationPortal.Api.Domain.Exception.ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "UpdateCustomThemesResource"));
            }

            var configSettings = (await _configSettingsRepository.GetConfigSettings()).Resource;
            var setter = new UpdateConfigSettingsSetter(configSettings);
            if (setter.SetModifiedFields(updateCustomThemesResource))
            {
                var updatedConfigSettings = await UpdateConfigSettingsAsync(configSettings);
                // The development file is rewritten only after the database commit has succeeded.
                // If the file write then throws, the new themes stay saved and the exception still
                // leaves through Invoke.
                if (global::Microsoft.Extensions.Hosting.HostEnvironmentEnvExtensions.IsDevelopment(_webHostEnvironment))
                {
                    await UpdateDevEnvThemes(configSettings);
                }

                return new global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource>(
                    new global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource
                    {
                        CustomThemes = updatedConfigSettings.CustomThemes,
                        EnableCustomThemes = updatedConfigSettings.EnableCustomThemes
                    });
            }

            return new global::Evmeto.AutomationPortal.Api.Resource.ResultResource<global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource>(
                new global::Evmeto.AutomationPortal.Api.Resource.UpdateCustomThemesResource
                {
                    CustomThemes = configSettings.CustomThemes,
                    EnableCustomThemes = configSettings.EnableCustomThemes
                });
        }

        /// <summary>
        /// Loads the development index page, replaces the content of the element with id
        /// CustomThemes with two script assignments, and writes the whole document back to the same
        /// path. CustomThemes is inserted verbatim, so it must already be a valid JavaScript
        /// expression. For example, CustomThemes "[]" with EnableCustomThemes true gives
        /// "window.customThemes = [];window.enableCustomThemes = true;". If the page has no such
        /// element, GetElementbyId returns null and setting InnerHtml throws
        /// NullReferenceException.
        /// </summary>
        private async global::System.Threading.Tasks.Task UpdateDevEnvThemes(global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings configSettings)
        {
            var document = await LoadHtmlDocumentAsync(DevIndexFilePath);
            var customThemesNode = document.GetElementbyId("CustomThemes");
            // bool.ToString() gives "True" or "False". ToLower turns that into the JavaScript
            // literals true or false.
            customThemesNode.InnerHtml = $"window.customThemes = {configSettings.CustomThemes};" +
                                         $"window.enableCustomThemes = {configSettings.EnableCustomThemes.ToString().ToLower()};";
            await global::System.IO.File.WriteAllTextAsync(DevIndexFilePath, document.DocumentNode.OuterHtml);
        }

        /// <summary>
        /// Reads the whole file into memory and parses it with HtmlAgilityPack. A missing file
        /// throws from ReadAllTextAsync before any parsing.
        /// </summary>
        private static async global::System.Threading.Tasks.Task<global::HtmlAgilityPack.HtmlDocument> LoadHtmlDocumentAsync(string filePath)
        {
            var html = await global::System.IO.File.ReadAllTextAsync(filePath);
            var document = new global::HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            return document;
        }

        /// <summary>
        /// Update, CompleteAsync and ReloadAsync run in that order, so the reload happens after the
        /// commit and the returned entity is refreshed after the save. Only DbUpdateException is
        /// converted here; any other exception leaves unchanged.
        /// </summary>
        private async global::System.Threading.Tasks.Task<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings> UpdateConfigSettingsAsync(global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings configSettings)
        {
            try
            {
                var updatedConfigSettings = _configSettingsRepository.Update(configSettings);
                await _unitOfWork.CompleteAsync();
                await _configSettingsRepository.ReloadAsync(updatedConfigSettings);
                return updatedConfigSettings;
            }
            catch (global::Microsoft.EntityFrameworkCore.DbUpdateException ex)
            {
                // The message joins the method name, the outer message and the inner message. When
                // there is no inner exception it ends with an empty part after a trailing space,
                // for example "UpdateConfigSettingsAsync error. <outer> ".
                var message = $"{nameof(UpdateConfigSettingsAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new global::Evmeto.AutomationPortal.Api.Domain.Exception.PortalApiException(message);
            }
        }
    }
}
namespace Evmeto.AutomationPortal.Api.Service.Config
{
    /// <summary>Validates config settings before persisting results to the database. </summary>
    public class ConfigSettingsValidator : global::Evmeto.AutomationPortal.Api.Service.ValidatorBase
    {
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidatePortalName(string value)
        {
            // First a value must be present, then its length is checked. The ConfigSettings type
            // argument ties the length check to that model's PortalName field.
            ValidateStringFieldRequired("PortalName", value);
            ValidateStringFieldMaxLength<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>("PortalName", value);
            return value;
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidatePortalDescription(string value)
        {
            // Same required-then-length rule as PortalName, applied to PortalDescription.
            ValidateStringFieldRequired("PortalDescription", value);
            ValidateStringFieldMaxLength<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>("PortalDescription", value);
            return value;
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidateLicense(string value)
        {
            // License is only required to be present; no maximum length is checked here. The
            // return value of the base check is passed straight back.
            return ValidateStringFieldRequired("License", value);
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public int ValidateQueryTimeoutSec(int value)
        {
            // The lower bound is 10; no upper bound is checked.
            return ValidateIntFieldMin("QueryTimeoutSec", value, 10);
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidateCurrencySymbol(string value)
        {
            // Same required-then-length rule as the other text fields, applied to CurrencySymbol.
            ValidateStringFieldRequired("CurrencySymbol", value);
            ValidateStringFieldMaxLength<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>("CurrencySymbol", value);
            return value;
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidateWikiName(string value)
        {
            // Same required-then-length rule as the other text fields, applied to WikiName.
            ValidateStringFieldRequired("WikiName", value);
            ValidateStringFieldMaxLength<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>("WikiName", value);
            return value;
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidateSupportLink(string value)
        {
            // Null or empty means no support link, and it passes without any URI check.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // UriKind.Absolute means a relative value such as "/help" fails, and only a complete,
            // well-formed absolute URI passes.
            if (global::System.Uri.IsWellFormedUriString(value, global::System.UriKind.Absolute))
            {
                return value;
            }

            // The rejected value is formatted into the error message so the caller can see what
            // failed.
            throw new global::Evmeto.AutomationPortal.Api.Domain.Exception.PortalApiException(string.Format(Resources.InvalidUrlError, value));
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public int ValidateDashboardRefreshMin(int value)
        {
            // The lower bound is 1; no upper bound is checked.
            return ValidateIntFieldMin("DashboardRefreshMin", value, 1);
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public int ValidateMaxRequestAttachmentMb(int value)
        {
            // Both bounds are checked, 10 at the low end and 2048 at the high end, in that order.
            // Their return values are discarded, and the value passed in is returned.
            ValidateIntFieldMin("MaxRequestAttachmentMb", value, 10);
            ValidateIntFieldMax("MaxRequestAttachmentMb", value, 2048);
            return value;
        }
        /// <summary>Validates config settings before persisting results to the database. </summary>
        public string ValidateProxyUsername(string value)
        {
            // ProxyUsername has only a length check and no required check, unlike most other text
            // fields here.
            ValidateStringFieldMaxLength<global::Evmeto.AutomationPortal.Common.Domain.Model.ConfigSettings>("ProxyUsername", value);
            return value;
        }
    }
}
