/*
 * Shared XML loading and XML-DSig signature checking for license loaders. Subclasses set
 * SignaturePath in their constructor before calling IsValidDocument. Loading errors become
 * licensing exceptions: a missing file becomes LicenseNotFound, and malformed XML becomes a format
 * error.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Evmeto.Management.Common.DotNet.Exception;

namespace Evmeto.Management.Common.DotNet.Licensing.Loader
{
    public abstract class Loader
    {
        /// <summary>
        /// XPath of the Signature element. It must use the "sig" prefix, which IsValidDocument maps
        /// to the XML-DSig namespace.
        /// </summary>
        protected string SignaturePath;
        /// <summary>
        /// RSA public key in the XML key format read by FromXmlString.
        /// </summary>
        protected readonly string PublicKey;

        protected Loader(string publicKey)
        {
            PublicKey = publicKey;
        }

        protected XmlDocument CreateDocumentFromFile(string licenseFile)
        {
            if (string.IsNullOrEmpty(licenseFile))
            {
                throw new ArgumentNullException(nameof(licenseFile));
            }

            // PreserveWhitespace keeps the document byte-for-byte as it was signed. Normalizing
            // whitespace would change the digest, and the signature check would fail.
            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.Load(licenseFile);
            }
            catch (FileNotFoundException)
            {
                throw LicensingExceptionFactory.LicenseNotFound();
            }
            catch (XmlException)
            {
                throw LicensingExceptionFactory.InvalidLicenseFileFormat(licenseFile);
            }
            return doc;
        }

        protected XmlDocument CreateDocumentFromXml(string entitlementXml)
        {
            if (string.IsNullOrEmpty(entitlementXml))
            {
                throw LicensingExceptionFactory.InvalidLicenseStringFormat();
            }

            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.LoadXml(entitlementXml);
            }
            catch (FileNotFoundException)
            {
                throw LicensingExceptionFactory.LicenseNotFound();
            }
            catch (XmlException)
            {
                throw LicensingExceptionFactory.InvalidLicenseStringFormat();
            }
            return doc;
        }

        /// <summary>
        /// Returns false when no signature element is found at SignaturePath, so an unsigned
        /// document counts as invalid, not as an error. Callers turn false into an
        /// invalid-signature exception.
        /// </summary>
        protected bool IsValidDocument(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            var key = new RSACryptoServiceProvider();
            key.FromXmlString(PublicKey);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");

            var signedXml = new SignedXml(doc);
            var sigNode = (XmlElement)doc.SelectSingleNode(SignaturePath, nsmgr);
            if (sigNode == null)
            {
                return false;
            }
            signedXml.LoadXml(sigNode);

            // Verifies the signature against the provided public key, not against any key embedded
            // in the signature, so only documents signed with the matching private key pass.
            return signedXml.CheckSignature(key);
        }
    }
}
