/*
 * Extends the attachment metadata resource with the attachment's raw content as bytes.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestAttachmentResource : RequestAttachmentInfoResource
    {
        public byte[] Content { get; set; }
    }
}
