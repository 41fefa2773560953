/*
 * Maps a stored query: its command text and type, the database connection it runs on, and the
 * outputs, parameters and fields tied to it. Every navigation collection is hidden from JSON, so
 * clients see only the query's own columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class Query : ObjectBase
{
    public string? CommandText { get; set; }

    public SqlCommandType CommandType { get; set; }

    [JsonIgnore] public DatabaseConnection? Connection { get; set; }

    [Column("ConnectionID")] public int ConnectionId { get; set; }

    [CanSort] public string? Name { get; set; }

    public bool Deleted { get; set; }

    [CanSort] public string? Description { get; set; }

    [CanSort] public string? Owner { get; set; }
    [JsonIgnore] public ICollection<QueryOutput>? QueryOutputs { get; set; }

    [JsonIgnore] public ICollection<QueryParameter>? QueryParameters { get; set; }

    [JsonIgnore] public ICollection<FieldParameter>? FieldParameters { get; set; }

    [JsonIgnore] public ICollection<Field>? Fields { get; set; }

    /// <summary>
    /// NotMapped keeps this out of the database mapping, so it stays null until code fills it.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public ICollection<OfferingLink>? OfferingLinks { get; set; }

    [JsonIgnore]
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<Query>();
}
