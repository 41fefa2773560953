/*
 * Base XML model for signed licenses, holding the fields every license type shares. XmlInclude
 * lets a serializer built for License produce PortalLicense.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace Evmeto.Management.Common.DotNet.Model
{
    [XmlInclude(typeof (PortalLicense))]
    [XmlType("license")]
    public abstract class License
    {
        [XmlElement("createddate")]
        public DateTime CreatedDate { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("instance")]
        public string Instance { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("company")]
        public Company Company { get; set; }

        /// <summary>
        /// New objects get a fresh uppercase GUID id. When deserializing, the id attribute in the
        /// XML replaces it.
        /// </summary>
        protected License()
        {
            Id = Guid.NewGuid().ToString().ToUpper();
            Version = string.Empty;
            Company = new Company();
            Instance = string.Empty;
        }

        public abstract void Sign(XmlDocument xmlDoc, AsymmetricAlgorithm key);

        public abstract string GetComment();
    }
}
