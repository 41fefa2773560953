using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request attachments, allowing filtering by properties such as Id, created, updated, field Id, name, and content type.
/// </summary>
public class RequestAttachmentFilter : ObjectFilterBase
{
    /// <summary>
    /// Only the properties a client sets restrict the attachments.
    /// </summary>
    public IdFilter? FieldId { get; set; }
    public StringFilter? Name { get; set; }
    public StringFilter? ContentType { get; set; }
}
