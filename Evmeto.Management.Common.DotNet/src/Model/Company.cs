/*
 * XML-serialized company details embedded in a license. Fields default to empty strings, and
 * equality compares all three fields.
 */
using System;
using System.Xml.Serialization;

namespace Evmeto.Management.Common.DotNet.Model
{
    [XmlType("Company")]
    public class Company : IEquatable<Company>
    {
        #region Constructor

        public Company()
        {
            Name = string.Empty;
            ContactName = string.Empty;
            ContactEmail = string.Empty;
        }

        #endregion

        #region Properties

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("contactname")]
        public string ContactName { get; set; }

        [XmlElement("contactemail")]
        public string ContactEmail { get; set; }

        /// <summary>
        /// XmlIgnore keeps this derived text out of the license XML. Example: Name "A" with
        /// ContactName "B" gives "A - B".
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get { return Name + " - " + ContactName; }
        }

        #endregion

        #region Equals 

        /// <summary>
        /// Plain ordinal string comparison. Two companies with the same name but different contact
        /// details are not equal.
        /// </summary>
        public bool Equals(Company other)
        {
            if (other == null)
            {
                return false;
            }

            return Name == other.Name && ContactName == other.ContactName && ContactEmail == other.ContactEmail;
        } 
        #endregion
    }
}
