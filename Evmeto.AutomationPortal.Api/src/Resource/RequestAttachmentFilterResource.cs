/*
 * Binds per-field filter criteria for request attachments from query keys. There are id filters
 * for the attachment, field and request ids, string filters for content type and name, and a
 * date-time filter on creation. RequestAttachmentQueryResource binds this under its filter key.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestAttachmentFilterResource
    {
        [FromQuery(Name = "id")]
        public IdFilter Id { get; set; }
        [FromQuery(Name = "fieldId")]
        public IdFilter FieldId { get; set; }
        [FromQuery(Name = "requestId")]
        public IdFilter RequestId { get; set; }

        [FromQuery(Name = "contentType")]
        public StringFilter ContentType { get; set; }

        [FromQuery(Name = "created")]
        public DateTimeFilter Created { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }
    }
}
