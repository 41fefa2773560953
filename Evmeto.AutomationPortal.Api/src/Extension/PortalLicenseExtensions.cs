/*
 * Fills an existing PortalLicense from license XML and reports success as a boolean instead of
 * throwing for bad content.
 */
using System.Xml.Serialization;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class PortalLicenseExtensions
    {
        public static bool FromXml(this PortalLicense license, string licenseXml)
        {
            if (!string.IsNullOrEmpty(licenseXml))
            {
                // The serializer and stream are created outside the try, so exceptions from them
                // reach the caller rather than becoming false.
                var licenseXmlSerializer = new XmlSerializer(typeof(License));
                using var licenseXmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(licenseXml));
                try
                {
                    // Any exception here is caught and returns false, including the cast failing
                    // when the result is not a PortalLicense.
                    var deserialized = (PortalLicense?)licenseXmlSerializer.Deserialize(licenseXmlStream);
                    // Map the serialized (from new License format) to the existing License structure
                    if (deserialized != null)
                    {
                        license.MobileEnabled = deserialized.MobileEnabled;
                        license.EvaluationPeriod = deserialized.EvaluationPeriod;
                        license.ExpiryDate = deserialized.ExpiryDate;
                        license.ServerList = deserialized.ServerList;
                        license.Type = deserialized.Type;
                        license.Version = deserialized.Version;
                        license.Id = deserialized.Id;
                        license.Company = deserialized.Company;
                        license.UserCount = deserialized.UserCount;
                        license.Instance = deserialized.Instance;
                        license.CreatedDate = deserialized.CreatedDate;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // True is also returned when deserialization yields null, which leaves the license
                // unchanged. Null or empty input returns false before any parsing.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
