/*
 * Maps a parameter of a query whose value comes from an output column, recorded through
 * QueryOutputId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class QueryParameter
{
    [Column("ID")] public int Id { get; set; }

    [Column("QueryID")] public int QueryId { get; set; }

    [JsonIgnore] public Query? Query { get; set; }

    public string? ParameterName { get; set; }

    [JsonIgnore] public QueryOutput? QueryOutput { get; set; }

    public bool Deleted { get; set; }

    [Column("QueryOutputID")] public int QueryOutputId { get; set; }
    [Column("UniqueID")] public Guid UniqueId { get; set; }
    /// <summary>
    /// These three properties dereference QueryOutput and its Query, so both must be loaded;
    /// otherwise they throw NullReferenceException.
    /// </summary>
    [JsonIgnore] public string? QueryOutputName => QueryOutput.ColumnName;
    [JsonIgnore] public string SourceQueryName => QueryOutput.Query.Name;
    [JsonIgnore] public int SourceQueryId => QueryOutput.Query.Id;
}
