/*
 * Three shapes for stored file content: an info record with id, name, file name and content type;
 * a full record that inherits those fields and adds the bytes; and an update payload that has no
 * Id or Name.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FileContentInfoResource
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }
    }

    public class FileContentResource : FileContentInfoResource
    {
        public byte[] Content { get; set; }
    }

    public class UpdateFileContentResource
    {
        public string FileName { get; set; }

        public string ContentType { get; set; }

        public byte[] Content { get; set; }
    }
}
