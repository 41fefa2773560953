/*
 * XML model of a portal license: type, optional expiry, licensed server ids, user limit and
 * evaluation length. It also builds a human-readable banner describing the license. The validator
 * reads these fields to decide whether the license applies to this machine.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace Evmeto.Management.Common.DotNet.Model
{
    [XmlType("portallicense")]
    public class PortalLicense : License
    {
        [XmlElement("type")]
        public PortalLicenseType Type { get; set; }

        [XmlElement("expirydate")]
        public DateTime? ExpiryDate { get; set; }

        [XmlElement("servers")]
        public ServerList ServerList { get; set; }

        /// <summary>
        /// 0 is read by the validator as unlimited.
        /// </summary>
        [XmlElement("usercount")]
        public int? UserCount { get; set; }

        [XmlElement("trialperiod")]
        public int? EvaluationPeriod { get; set; }

        [XmlElement("mobileenabled")]
        public bool MobileEnabled { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before reading elements, so a missing element keeps
        /// its default here: Production, 3000 users, 14 evaluation days and mobile enabled.
        /// </summary>
        public PortalLicense()
        {
            ServerList = new ServerList();
            Type = PortalLicenseType.Production;
            UserCount = 3000;
            EvaluationPeriod = 14;
            MobileEnabled = true;
        }

        public override void Sign(XmlDocument xmlDoc, AsymmetricAlgorithm key)
        {
        }

        /// <summary>
        /// Lines end in CRLF. A null ExpiryDate prints as empty, and the expiry uses the current
        /// culture's date format, while the created date is fixed to yyyy-MM-dd.
        /// </summary>
        public override string GetComment()
        {

            var top = "\r\n" +
                      "******************************************************************************************\r\n" +
                      "\r\n" +
                      "Evmeto Licence subject to Evmeto End User Licence Agreement\r\n" +
                      "\r\n" +
                      "License Id: " + Id + "\r\n" +
                      "Date: " + CreatedDate.ToString("yyyy-MM-dd") + "\r\n" +
                      "Type: " + Type + "\r\n" +
                      "Company Name: " + Company.Name + "\r\n" +
                      "Subscription Expiry Date: " + ExpiryDate + "\r\n";
            // One tab-indented server id per line; an empty list leaves a blank line under
            // "Servers:".
            var serverList = string.Join("\r\n", ServerList.Servers.Select(p => "\t" + p.Id).ToArray());
            var bottom = "Servers:\r\n" +
                         serverList + "\r\n" +
                         "******************************************************************************************\r\n";
            return top + bottom;
        }
    }
}
