/*
 * Checks that the portal licence validator refuses every licence whose signature does not hold,
 * through both Validate and the static IsValidFormat, with the same message from each. Test
 * licences are serialized from a PortalLicense whose content would pass, then left unsigned, or
 * signed and altered afterwards. Text that is not XML fails with the format error and its own
 * error code instead.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;
using Evmeto.Management.Common.DotNet.Exception;
using Evmeto.Management.Common.DotNet.Helper;
using Evmeto.Management.Common.DotNet.Licensing.Validator;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.AutomationPortal.Tests.Licensing
{
    // Job L1: the licence check as the API runs it (LicensingMiddleware: Validate; license upload: Reset, then IsValidFormat).
    // No licence that passes can be made here: every case must be refused with 007's message.
    public class PortalLicenseValidatorTests
    {
        private const string InvalidSignature = "The portal licence file has an invalid signature and will not be processed. Please re-download or retrieve a new licence.";
        private const string InvalidFormat = "The license string is not in a valid format.";

        /// <summary>
        /// One licence has no signature element. The other is signed and then has its user count
        /// changed from 10 to 100000, which breaks the digest.
        /// </summary>
        public static TheoryData<string> ForgedLicenses()
        {
            return new TheoryData<string>
            {
                LicenseXml(),                                  // no signature
                Sign(LicenseXml()).Replace("<usercount>10<", "<usercount>100000<"), // signed text altered
            };
        }

        [Theory]
        [MemberData(nameof(ForgedLicenses))]
        public void Validate_RefusesUnsignedOrForgedLicense(string license)
        {
            IPortalLicenseValidator validator = new PortalLicenseValidator();
            validator.Reset();

            var validateError = Assert.Throws<LicensingException>(() => validator.Validate(license, 5));
            // The upload check must refuse the same licence with the same message.
            var uploadError = Assert.Throws<LicensingException>(() => PortalLicenseValidator.IsValidFormat(license));

            Assert.Equal(InvalidSignature, validateError.Message);
            Assert.Equal(LicensingErrorCodes.LicenseInvalidSignature, validateError.ErrorCode);
            Assert.Equal(InvalidSignature, uploadError.Message);
        }

        [Theory]
        [InlineData("this is not a licence")]
        [InlineData("")]
        public void Validate_RefusesTextThatIsNotXml(string license)
        {
            // Plain text and the empty string are both not XML, so they fail with the format error
            // instead of the signature error.
            IPortalLicenseValidator validator = new PortalLicenseValidator();

            var error = Assert.Throws<LicensingException>(() => validator.Validate(license, 5));

            Assert.Equal(InvalidFormat, error.Message);
            Assert.Equal(LicensingErrorCodes.InvalidLicenseStringFormat, error.ErrorCode);
            Assert.Equal(InvalidFormat, Assert.Throws<LicensingException>(() => PortalLicenseValidator.IsValidFormat(license)).Message);
        }

        // A production licence for this host that would pass every other check (host, expiry, user count).
        private static string LicenseXml()
        {
            var license = new PortalLicense { UserCount = 10, ExpiryDate = DateTime.Today.AddYears(1) };
            // The server entry is this machine's Win32_ComputerSystemProduct UUID, so the host
            // check would match wherever the test runs.
            license.ServerList.Servers.Add(new Server { Id = Wmi.GetIdentifier("Win32_ComputerSystemProduct", "UUID") });
            using var writer = new StringWriter();
            new XmlSerializer(typeof(License)).Serialize(writer, license);
            return writer.ToString();
        }

        // Enveloped XML signature made with a throwaway key generated here.
        private static string Sign(string xml)
        {
            // PreserveWhitespace keeps the text exactly as signed, so the only change the
            // validator can see is the deliberate edit.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            using var key = RSA.Create(2048);
            var signedXml = new SignedXml(doc) { SigningKey = key };
            // An empty URI references the whole document, and the enveloped transform leaves the
            // Signature element out of its own digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            // The signature is placed inside the root element, which is what makes it enveloped.
            doc.DocumentElement!.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return doc.OuterXml;
        }
    }
}
