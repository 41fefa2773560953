/*
 * Maps a service record: its display details, active and deleted flags, owner, the offerings under
 * it, and the service integration triggers tied to it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Evmeto.AutomationPortal.Common.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class Service : ObjectBase
    {
        /// <summary>
        /// Name and Owner are the members of this class marked CanSort, so they feed
        /// SortableFields.
        /// </summary>
        [CanSort]
        [MaxLength(256)]
        [JsonConverter(typeof(JsonTrimConverter))]
        public string Name { get; set; }
        [MaxLength(512)]
        public string Description { get; set; }
        [MaxLength(128)]
        public string Color { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        [MaxLength(128)]
        public string Icon { get; set; }
        [CanSort]
        [MaxLength(512)]
        public string Owner { get; set; }

        public List<Offering> Offerings { get; set; }

        /// <summary>
        /// Each trigger's ServiceId column is the foreign key back to this service.
        /// </summary>
        [ForeignKey("ServiceId")]
        public List<ServiceIntegrationTrigger> IntegrationTriggers { get; set; }

        /// <summary>
        /// Built by CanSortAttribute for this type; JsonIgnore keeps it out of JSON handling.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields => CanSortAttribute.GetSortableFields<Service>();
    }
}
