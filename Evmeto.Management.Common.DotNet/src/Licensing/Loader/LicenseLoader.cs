/*
 * Base for loaders that read signed license XML files from disk and turn them into License
 * objects. Build loads a file, skips documents whose root is not "license", checks the signature
 * against the public key, then hands a text copy of the document to the subclass's Deserialize.
 * GetLicenses applies Build to each file with the subclass's extension in a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Evmeto.Management.Common.DotNet.Model;
using Evmeto.Management.Common.DotNet.Exception;

namespace Evmeto.Management.Common.DotNet.Licensing.Loader
{
    public abstract class LicenseLoader : Loader
    {
        /// <summary>
        /// Set by subclasses; GetLicenses uses it as the search pattern "*.&lt;extension&gt;".
        /// </summary>
        protected string LicenseFileExtension;
        protected LicenseLoader(string publicKey) : base(publicKey)
        {
            SignaturePath = "/license/sig:Signature";
        }
        /// <summary>
        /// Writes the document back to text because Deserialize reads from a StringReader. Any
        /// failure, including in Deserialize, becomes a null result instead of an exception.
        /// </summary>
        public License LoadLicense(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }
            try
            {
                using var writer = new StringWriter();
                using (var xmlWriter = new XmlTextWriter(writer))
                {
                    doc.WriteTo(xmlWriter);
                }

                using var reader = new StringReader(writer.ToString());
                return Deserialize(reader);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        public License Build(string licenseFile)
        {
            if (string.IsNullOrEmpty(licenseFile))
            {
                throw new ArgumentNullException(nameof(licenseFile));
            }

            XmlDocument doc = CreateDocumentFromFile(licenseFile);

            // A file that parses but has another root element yields null instead of an error.
            // GetLicenses relies on this to skip unrelated XML files.
            if (doc.SelectSingleNode("license") == null)
            {
                return null;
            }

            if (!IsValidDocument(doc))
            {
                throw LicensingExceptionFactory.LicenseInvalidSignature(licenseFile);
            }

            return LoadLicense(doc);
        }
        public IEnumerable<License> GetLicenses(string licensesPath)
        {
            if (string.IsNullOrEmpty(licensesPath))
            {
                throw new ArgumentNullException(nameof(licensesPath));
            }

            // The query is lazy: files are read only while the result is enumerated, and again on
            // each enumeration. An invalid signature throws at that point, not here.
            return Directory.GetFiles(licensesPath, "*." + LicenseFileExtension).Select(license => Build(license)).Where(license => license != null);
        }
        public abstract License Deserialize(StringReader reader);
    }
}
