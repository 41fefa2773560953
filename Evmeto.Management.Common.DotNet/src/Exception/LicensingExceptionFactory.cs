/*
 * Builds the licensing exceptions thrown by the loaders and validators, pairing a localized
 * message from Strings with the matching code from LicensingErrorCodes. Every method returns the
 * exception instead of throwing it, so callers write "throw LicensingExceptionFactory.X(...)".
 * Messages that take arguments are filled in through one invariant-culture formatter.
 */
using System;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.Management.Common.DotNet.Exception
{
    public static class LicensingExceptionFactory
    {
        /// <summary>
        /// Invariant culture keeps numbers in messages, such as a user count, the same on every
        /// machine locale.
        /// </summary>
        private static string FormatMessage(string format, params object[] arguments)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, arguments);
        }

        public static System.Exception InvalidLicenseStringFormat()
        {
            return new LicensingException(Strings.InvalidLicenseStringFormat, LicensingErrorCodes.InvalidLicenseStringFormat);
        }

        public static System.Exception InvalidLicenseFileFormat(string file)
        {
            return new LicensingException(FormatMessage(Strings.InvalidLicenseFileFormat, file), LicensingErrorCodes.InvalidLicenseFileFormat);
        }

        public static System.Exception PortalLicenseInvalidSignature()
        {
            // Shares the LicenseInvalidSignature code with the file-based variant below, so
            // callers cannot tell the two apart by code alone; only the message differs, and this
            // one names no file.
            return new LicensingException(Strings.PortalLicenseInvalidSignature, LicensingErrorCodes.LicenseInvalidSignature);
        }

        public static System.Exception LicenseExpired()
        {
            return new LicensingException(Strings.LicenseExpired, LicensingErrorCodes.LicenseExpired); 
        }

        public static System.Exception LicenseInvalidSignature(string file)
        {
            return new LicensingException(FormatMessage(Strings.LicenseInvalidSignature, file), LicensingErrorCodes.LicenseInvalidSignature);
        }

        public static System.Exception LicenseNotFound()
        {
            return new LicensingException(Strings.LicenseNotFound, LicensingErrorCodes.LicenseFileNotFound);
        }

        public static System.Exception NoValidPortalLicense(string hostName)
        {
            return new LicensingException(FormatMessage(Strings.NoValidPortalLicense, hostName), LicensingErrorCodes.NoValidPortalLicense);
        }

        /// <summary>
        /// Reads the limit from the license, not the caller's count, so the message reports the
        /// licensed maximum.
        /// </summary>
        public static System.Exception InvalidUserCount(PortalLicense license)
        {
            return new LicensingException(FormatMessage(Strings.InvalidUserCount, license.UserCount), LicensingErrorCodes.InvalidUserCount);
        }

        public static System.Exception EvaluationExpired()
        {
            return new LicensingException(Strings.EvaluationExpired, LicensingErrorCodes.EvaluationExpired);
        }
    }
}
