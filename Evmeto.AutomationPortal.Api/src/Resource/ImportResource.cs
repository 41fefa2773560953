/*
 * Defines the upload body for imports: a byte payload, its content type, and a collision policy
 * that defaults to Keep when the request omits it. Each subclass names one kind of imported
 * resource. Some add the IDs that place the import under a service, offering or folder.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ImportResource
    {
        /// <summary>
        /// Zipped byte stream serialized as JSON.
        /// </summary>
        public byte[]? Content { get; set; }

        public string? ContentType { get; set; }

        /// <summary>
        /// How to handle collisions between the imported resource and an
        /// existing resource.
        /// </summary>
        public CollisionOptions CollisionOptions { get; set; } = CollisionOptions.Keep;
    }

    public class ServiceImportResource : ImportResource { }

    /// <summary>
    /// ServiceId is a plain int, while FolderId is nullable, so only the folder may be left out.
    /// </summary>
    public class OfferingImportResource : ImportResource
    {
        public int ServiceId { get; set; }

        public int? FolderId { get; set; }
    }

    public class FieldImportResource : ImportResource
    {
        public int OfferingId { get; set; }
    }

    public class DbConnectionImportResource : ImportResource { }

    public class DbQueryImportResource : ImportResource { }

    public class ListImportResource : ImportResource { }

    public class WikiItemImportResource : ImportResource
    {
        public int? FolderId { get; set; }
    }

    public class FeedbackImportResource : ImportResource { }

    public class LogImportResource : ImportResource { }

    public class WebhookIntegrationImportResource : ImportResource { }

    /// <summary>
    /// Root triggers carry no parent ID, unlike the service, offering and folder trigger imports
    /// below.
    /// </summary>
    public class RootIntegrationTriggerImportResource : ImportResource { }

    public class ServiceIntegrationTriggerImportResource : ImportResource
    {
        public int ServiceId { get; set; }
    }

    public class OfferingIntegrationTriggerImportResource : ImportResource
    {
        public int OfferingId { get; set; }
    }

    /// <summary>
    /// Unlike WikiItemImportResource, FolderId is not nullable here, so a body without it leaves
    /// the value at 0.
    /// </summary>
    public class FolderIntegrationTriggerImportResource : ImportResource
    {
        public int FolderId { get; set; }
    }
}
