using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Extension;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.Management.Common.DotNet.Helper;
using Evmeto.Management.Common.DotNet.Licensing.Validator;
using Evmeto.Management.Common.DotNet.Model;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.License
{
    /// <summary>
    /// Reports on the stored portal licence: whether it passes the same check the licensing
    /// middleware makes, this server's id, the directory's user count and how it compares with the
    /// licensed count. It only reports; nothing here makes a licence pass.
    /// </summary>
    public class LicenseSvc : SvcBase<LicenseSvc>, ILicenseSvc
    {
        /// <summary>
        /// Share of the licensed user count, in percent, from which the licence is reported as
        /// nearing its user capacity.
        /// </summary>
        private const int NearingUserCapacityPercent = 90;

        private readonly IConfigSettingsRepository _configSettingsRepository;
        private readonly IPortalLicenseValidator _licenseValidator;
        private readonly IDirectoryClient _directoryClient;
        private readonly IMapper _mapper;

        public LicenseSvc(IConfigSettingsRepository configSettingsRepository, IPortalLicenseValidator licenseValidator,
            IDirectoryClient directoryClient, IMapper mapper, ILogger<LicenseSvc> logger) : base(logger)
        {
            EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
            EnsureArg.IsNotNull(licenseValidator, nameof(licenseValidator));
            EnsureArg.IsNotNull(directoryClient, nameof(directoryClient));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _configSettingsRepository = configSettingsRepository;
            _licenseValidator = licenseValidator;
            _directoryClient = directoryClient;
            _mapper = mapper;
        }

        public async Task<ResultResource<LicenseResource>> GetLicenseAsync(LicenseQueryResource queryResource)
        {
            return await Invoke(async () => await GetAsync(queryResource), Resources.GetLicenseError);
        }

        private async Task<ResultResource<LicenseResource>> GetAsync(LicenseQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            var settings = await _configSettingsRepository.GetConfigSettings();
            var licenseString = settings.Resource?.License;

            if (string.IsNullOrEmpty(licenseString))
            {
                throw new ResourceNotFoundException(Resources.NoLicenseFound);
            }

            var userCount = _directoryClient.GetUserCount();

            var licenseResource = new LicenseResource
            {
                // The host id a production licence must list, as the validator reads it.
                ServerId = Wmi.GetIdentifier("Win32_ComputerSystemProduct", "UUID"),
                CurrentUserCount = userCount
            };

            PortalLicense license;
            try
            {
                license = _licenseValidator.Validate(licenseString, userCount);
                licenseResource.IsValid = true;
                licenseResource.IsLicenseNearingUserCapacity =
                    PortalLicenseValidator.IsLicenseNearingUserCapacity(licenseString, NearingUserCapacityPercent, userCount);
            }
            catch (Management.Common.DotNet.Exception.LicensingException ex)
            {
                // The licence failed the check and stays invalid; its contents are read without
                // being trusted, only to describe it (expiry date, user count).
                Logger.LogWarning(ex, string.Format(Resources.LicensingError, ex.Message));

                license = new PortalLicense();
                if (!license.FromXml(licenseString))
                {
                    throw new PortalApiException(Resources.LicenseInvalidFormat);
                }
            }

            _mapper.Map(license, licenseResource);

            // A licensed user count of 0 means no limit, as in the validator.
            licenseResource.IsOverLicensedUserCapacity = license.UserCount is > 0 && userCount > license.UserCount;
            licenseResource.License = queryResource.IncludeLicense ? license : null;

            return new ResultResource<LicenseResource>(licenseResource);
        }
    }
}
