/*
 * Maps one history entry of a request onto its table, with the column attributes setting ID column
 * names and storing Created as datetime.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class RequestHistory
{
    [CanSort] [Column("ID")] public int Id { get; set; }
    [CanSort] [Column(TypeName = "datetime")] public DateTime Created { get; set; }
    [CanSort] public string? User { get; set; }
    [CanSort] public string? Action { get; set; }
    [Column("RequestID")] public int RequestId { get; set; }
    [Column("UniqueID")] public Guid UniqueId { get; set; }

    /// <summary>
    /// Calls GetSortableFields on every read, based on the CanSort marks on this class.
    /// </summary>
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestHistory>();
}
