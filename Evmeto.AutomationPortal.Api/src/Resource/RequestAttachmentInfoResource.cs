/*
 * Carries an attachment's metadata without its bytes. RequestAttachmentResource derives from it
 * and adds the Content array.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestAttachmentInfoResource 
    {
        public int Id { get; set; }

        public int FieldId { get; set; }

        public int RequestId { get; set; }

        public string ContentType { get; set; }

        public DateTime Created { get; set; }

        public string Name { get; set; }
    }
}
