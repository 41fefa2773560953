/*
 * Maps one header name and value of a webhook integration, joined to its parent through the
 * WebhookIntegrationID column. The parent link is kept out of JSON, and Deleted flags the row.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class WebhookIntegrationHeader : ObjectBase
    {
        [CanSort]
        [Column("WebhookIntegrationID")]
        public int WebhookIntegrationId { get; set; }

        [CanSort]
        [System.ComponentModel.DataAnnotations.MaxLength(256)]
        public string HeaderName { get; set; }

        [CanSort]
        [System.ComponentModel.DataAnnotations.MaxLength(512)]
        public string HeaderValue { get; set; }

        [JsonIgnore]
        public WebhookIntegration WebhookIntegration { get; set; }

        public bool Deleted { get; set; }
    }
}
