/*
 * Defines the licensing exception type and the fixed set of error-code strings it carries. Callers
 * read ErrorCode to tell failures apart without parsing the message text. The message is built
 * separately and is meant for people.
 */
using System;
using System.Runtime.Serialization;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.Management.Common.DotNet.Exception
{
    /// <summary>
    /// Each code's text is the same as its member name, so a code can be logged or compared as
    /// plain text. The members are static but not readonly, so any code can reassign them.
    /// </summary>
    public static class LicensingErrorCodes
    {
        public static string EntitlementInvalidSignature = "EntitlementInvalidSignature";
        public static string LicenseExpired = "LicenseExpired";
        public static string LicenseInvalidSignature = "LicenseInvalidSignature";
        public static string LicenseFileNotFound = "LicenseFileNotFound";
        public static string NoValidModuleLicense = "NoValidModuleLicense";
        public static string NoValidModuleLicenseForSubscriptionOrTenant = "NoValidModuleLicenseForSubscriptionOrTenant";
        public static string NoValidRunbookStudioLicense = "NoValidRunbookStudioLicense";
        public static string InvalidLicenseStringFormat = "InvalidLicenseStringFormat";
        public static string InvalidLicenseFileFormat = "InvalidLicenseFileFormat";
        public static string NoValidPortalLicense = "NoValidPortalLicense";
        public static string InvalidUserCount = "InvalidUserCount";
        public static string EvaluationExpired= "EvaluationExpired";
    }
    
    public class LicensingException : System.Exception
    {
        /// <summary>
        /// ErrorCode is only set by the (message, errorCode) constructor. With every other
        /// constructor it stays null, so callers must allow for a missing code.
        /// </summary>
        public string ErrorCode { get; }

        public LicensingException()
        {
        }

        public LicensingException(string message) : base(message)
        {
        }

        public LicensingException(string message, string errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public LicensingException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor; the base restores the message and inner exception, but
        /// ErrorCode is not restored here.
        /// </summary>
        protected LicensingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
