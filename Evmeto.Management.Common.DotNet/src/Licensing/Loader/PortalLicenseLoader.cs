/*
 * Loads a portal license from an XML string, not a file, and returns it only if its XML-DSig
 * signature checks out. Build parses the string, returns null when the root is not "license",
 * throws when the signature is missing or wrong, and then deserializes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Evmeto.Management.Common.DotNet.Model;
using Evmeto.Management.Common.DotNet.Exception;

namespace Evmeto.Management.Common.DotNet.Licensing.Loader
{
    public class PortalLicenseLoader : Loader
    {
        public PortalLicenseLoader(string publicKey) : base(publicKey) 
        {
            SignaturePath = "/license/sig:Signature";
        }

        /// <summary>
        /// An empty or null string and unparsable XML both end as InvalidLicenseStringFormat. The
        /// string is never treated as a file path.
        /// </summary>
        public License Build(string licenseXml)
        {
            if (string.IsNullOrEmpty(licenseXml))
            {
                throw LicensingExceptionFactory.InvalidLicenseStringFormat();
            }

            XmlDocument doc = CreateDocumentFromXml(licenseXml);

            if (doc.SelectSingleNode("license") == null)
            {
                return null;
            }

            if (!IsValidDocument(doc))
            {
                throw LicensingExceptionFactory.PortalLicenseInvalidSignature();
            }

            return LoadPortalLicense(doc);
        }

        private PortalLicense LoadPortalLicense(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            using (var writer = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(writer))
                {
                    doc.WriteTo(xmlWriter);
                }

                using (var reader = new StringReader(writer.ToString()))
                {
                    // The serializer is built for the abstract License. The XmlInclude on License
                    // lets it create a PortalLicense, which the cast requires; deserialization
                    // errors are not caught here.
                    var serializer = new XmlSerializer(typeof(License));
                    return (PortalLicense)serializer.Deserialize(reader);
                }
            }
        }
    }
}
