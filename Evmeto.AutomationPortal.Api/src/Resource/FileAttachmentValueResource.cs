/*
 * Holds an uploaded file's name, raw bytes and content type, each optional.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FileAttachmentValueResource
    {
        public string? Name { get; set; }

        public byte[]? Content { get; set; }

        public string? ContentType { get; set; }
    }
}
