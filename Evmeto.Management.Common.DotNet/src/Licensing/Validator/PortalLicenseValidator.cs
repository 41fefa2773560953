/*
 * Checks a signed portal license string against this machine and a user count, and throttles full
 * checks to once per 24 hours. Each Validate call verifies the signature through
 * PortalLicenseLoader. Expiry, host and user-count or evaluation checks run only when the last
 * successful validation is more than 24 hours old. _lastTimeValidated is the state shared between
 * calls; a failed check clears it so the next call checks again. The static helpers load the
 * license on their own and do not touch that state.
 */
using Evmeto.Management.Common.DotNet.Helper;
using System;
using System.Linq;
using Evmeto.Management.Common.DotNet.Licensing.Loader;
using Evmeto.Management.Common.DotNet.Exception;
using Evmeto.Management.Common.DotNet.Model;
using System.Globalization;
using System.IO;

namespace Evmeto.Management.Common.DotNet.Licensing.Validator
{
    public interface IPortalLicenseValidator
    {
        void Reset();
        PortalLicense Validate(string licenseString, int userCount);
    }

    public class PortalLicenseValidator : Validator, IPortalLicenseValidator
    {
        /// <summary>
        /// Hardware UUID of this machine, read once at construction and compared with the license's
        /// server ids.
        /// </summary>
        private string _hostId;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Validate always runs the full checks.
        /// </summary>
        private DateTime _lastTimeValidated;

        public PortalLicenseValidator()
        {
            InitializeHostName();
        }

        private void InitializeHostName()
        {
            _hostId = Wmi.GetIdentifier("Win32_ComputerSystemProduct", "UUID");
        }

        /// <summary>
        /// Clearing the timestamp forces the next Validate to run all checks, for example after the
        /// license string changes.
        /// </summary>
        public void Reset()
        {
            _lastTimeValidated = new DateTime();
        }

        public PortalLicense Validate(string licenseString, int userCount)
        {
            var loader = new PortalLicenseLoader(Strings.PublicKey);
            var portalLicense = (PortalLicense)loader.Build(licenseString);
            // Inside the 24-hour window the license is returned after the signature check only.
            // Expiry and host are not checked again.
            if (DateTime.Now <= _lastTimeValidated + TimeSpan.FromHours(24))
            {
                return portalLicense;
            }

            var validationDateTime = GetDateTime().Date;

            // The date part of the current time is compared with >, so a license whose ExpiryDate
            // falls at midnight still passes on that day. A null ExpiryDate never expires.
            if (portalLicense.ExpiryDate != null && validationDateTime > portalLicense.ExpiryDate)
            {
                _lastTimeValidated = new DateTime();
                throw LicensingExceptionFactory.LicenseExpired();
            }

            if (portalLicense.Type == PortalLicenseType.Production ||
                portalLicense.Type == PortalLicenseType.NonProduction)
            {
                ValidateProduction(portalLicense, userCount);
            }

            if (portalLicense.Type == PortalLicenseType.Evaluation)
            {
                ValidateEvaluation(portalLicense);
            }

            // Set only after every check has passed, so an exception leaves the next call running
            // the full checks again.
            _lastTimeValidated = DateTime.Now;

            return portalLicense;
        }

        /// <summary>
        /// Production and NonProduction are treated the same. The host UUID must match a listed
        /// server id exactly, with case and format as stored.
        /// </summary>
        private void ValidateProduction(PortalLicense license, int userCount)
        {
            if (!license.ServerList.Servers.Any(s => s.Id == _hostId))
            {
                _lastTimeValidated = new DateTime();
                throw LicensingExceptionFactory.NoValidPortalLicense(_hostId);
            }

            // A UserCount of 0 means no limit, and null also passes, because userCount > null is
            // false. Example: with a limit of 3000, 3000 users pass and 3001 users throw.
            if (license.UserCount != 0 && userCount > license.UserCount)
            {
                _lastTimeValidated = new DateTime();
                throw LicensingExceptionFactory.InvalidUserCount(license);
            }
        }

        /// <summary>
        /// The first run on a machine stores an encrypted expiry date in a per-license file under
        /// the common application data folder. Later runs read that file instead of the license, so
        /// the evaluation period counts from first use.
        /// </summary>
        private void ValidateEvaluation(PortalLicense license)
        {
            var baseLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Evmeto Automation");

            var configLocation = Path.Combine(baseLocation, "KALDATA");
            var licenseLocation = Path.Combine(configLocation, license.Id + ".eval");

            if (!Directory.Exists(configLocation))
            {
                Directory.CreateDirectory(configLocation);
            }

            if (!File.Exists(licenseLocation))
            {
                // A null EvaluationPeriod falls back to 14 days: first use today gives a stored
                // expiry 14 days later.
                var expiryDate = DateTime.Today.Add(new TimeSpan(license.EvaluationPeriod ?? 14, 0, 0, 0));
                var expiryDateString = Encryption.EncryptString(expiryDate.ToString("yyyy-MM-dd"));
                File.WriteAllText(licenseLocation, expiryDateString);
                return;
            }

            var expiryTimestampString = File.ReadAllText(licenseLocation);
            var decryptedDate = Encryption.DecryptString(expiryTimestampString);

            var convertedTime = DateTime.ParseExact(decryptedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The parsed date is midnight, so the evaluation stops working from the start of the
            // stored day.
            if (convertedTime < DateTime.Now)
            {
                throw LicensingExceptionFactory.EvaluationExpired();
            }
        }
        
        public static bool IsValidFormat(string licenseString)
        {
            var loader = new PortalLicenseLoader(Strings.PublicKey);
            var portalLicense = (PortalLicense)loader.Build(licenseString);

            return portalLicense != null;
        }

        /// <summary>
        /// Capacity uses integer division: percent 80 with UserCount 3000 gives 2400, so 2400 users
        /// return true and 2399 return false. Unlimited (0) always returns false. A null UserCount
        /// makes the capacity null, and the comparison is then false.
        /// </summary>
        public static bool IsLicenseNearingUserCapacity(string licenseString, int percent, int userCount)
        {
            var loader = new PortalLicenseLoader(Strings.PublicKey);
            var license = (PortalLicense)loader.Build(licenseString);

            if (license.UserCount == 0)
            {
                return false;
            }
            int? userCapacity = percent * license.UserCount / 100;
            
            if (userCount >= userCapacity)
            {
                return true;
            }

            return false;
        }
    }

    public class ValidationResult
    {
        public PortalLicense License { get; set; }
        public bool NearingUserCapacity { get; set; }
    }

}
