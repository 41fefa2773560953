/*
 * Maps a webhook integration with its headers and its triggers at root, service and offering
 * level. Each trigger list joins through an IntegrationId column. The endpoint, headers and
 * triggers are all kept out of JSON. RootLink, ServiceLinks and OfferingLinks have no database
 * column and are also left out of JSON.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class WebhookIntegration : ObjectBase
    {

        [CanSort]
        [MaxLength(256)]
        public string Name { get; set; }
        [MaxLength(512)]
        public string Description { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// JsonIgnore means the endpoint value is never written when this type is serialised.
        /// </summary>
        [JsonIgnore]
        public string Endpoint { get; set; }
        public bool IncludeRequestData { get; set; }
        [CanSort]
        [MaxLength(512)]
        public string Owner { get; set; }

        /// <summary>
        /// Child table containing the webhook's headers
        /// </summary>
        [JsonIgnore]
        public List<WebhookIntegrationHeader> WebhookIntegrationHeaders { get; set; }

        [ForeignKey("IntegrationId")]
        [JsonIgnore]
        public List<RootIntegrationTrigger> RootIntegrationTriggers { get; set; }

        [ForeignKey("IntegrationId")]
        [JsonIgnore]
        public List<ServiceIntegrationTrigger> ServiceIntegrationTriggers { get; set; }

        [ForeignKey("IntegrationId")]
        [JsonIgnore]
        public List<OfferingIntegrationTrigger> OfferingIntegrationTriggers { get; set; }

        /// <summary>
        /// NotMapped: these three are not stored, so they hold values only while the object is in
        /// memory and must be set again after loading.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public bool RootLink { get; set; }
        
        [JsonIgnore]
        [NotMapped]
        public List<ServiceLink> ServiceLinks { get; set; }
        
        [JsonIgnore]
        [NotMapped]
        public List<OfferingLink> OfferingLinks { get; set; }

        /// <summary>
        /// Name and Owner are the members marked CanSort in this class.
        /// </summary>
        public static IList<string> SortableFields => CanSortAttribute.GetSortableFields<WebhookIntegration>();
    }
}
