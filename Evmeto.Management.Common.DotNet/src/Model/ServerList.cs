/*
 * Wraps the licensed servers for XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evmeto.Management.Common.DotNet.Model
{
    [XmlType]
    public class ServerList
    {
        #region Properties

        public ServerList()
        {
            Servers = new List<Server>();
        }

        /// <summary>
        /// Items appear as repeated "server" elements directly inside "servers", with no extra
        /// wrapper.
        /// </summary>
        [XmlElement("server")]
        public List<Server> Servers { get; set; }
        #endregion
    }
}
