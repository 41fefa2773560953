/*
 * Maps a submitted request for an offering, keeping copies of the offering and service names,
 * savings, tag and state in its own columns beside the foreign keys. Data is a single text column,
 * and SecureData holds the related SecureRequestData rows.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class Request : ObjectBase
{
    [CanSort] public decimal CostSaved { get; set; }
    public string? Data { get; set; }
    public bool Deleted { get; set; }
    [CanSort] public string? ExternalId { get; set; }
    public string? Message { get; set; }
    [CanSort] [Column("OfferingID")] public int OfferingId { get; set; }
    [CanSort] public string? OfferingName { get; set; }
    public Offering? Offering { get; set; }
    [CanSort] public string? RequestedBy { get; set; }

    /// <summary>
    /// The foreign key is the State string column, so State must equal a RequestState.Value for
    /// this navigation to resolve.
    /// </summary>
    [ForeignKey("State")]
    public virtual RequestState? RequestState { get; set; }

    [CanSort] public string? RunbookOwner { get; set; }
    public List<SecureRequestData>? SecureData { get; set; }
    [CanSort] [Column("ServiceID")] public int ServiceId { get; set; }
    [CanSort] public string? ServiceName { get; set; }
    [CanSort] public string? State { get; set; }
    [CanSort] public string? StateReason { get; set; }
    [CanSort] public string? Tag { get; set; }
    [CanSort] public int TimeSaved { get; set; }

    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<Request>();
}
