/*
 * Maps one named output column of a query; its related parameters stay hidden from JSON and
 * Deleted marks it removed.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class QueryOutput
{
    [Column("ID")] public int Id { get; set; }

    [Column("QueryID")] public int QueryId { get; set; }

    [JsonIgnore] public Query? Query { get; set; }

    public string? ColumnName { get; set; }

    public bool Deleted { get; set; }
    [Column("UniqueID")] public Guid UniqueId { get; set; }

    [JsonIgnore] public ICollection<QueryParameter>? QueryParameters { get; set; }
}
