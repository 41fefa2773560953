namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Export package returned to the client; Content holds the archive bytes.
    /// </summary>
    public class ExportResource
    {
        /// <summary>
        /// Zipped byte stream serialized as JSON.
        /// </summary>
        public byte[]? Content { get; set; }

        public string? ContentType { get; set; }
    }
}
