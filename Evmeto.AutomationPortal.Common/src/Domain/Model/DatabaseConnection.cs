/*
 * Holds the settings of a SQL database connection as an entity derived from ObjectBase. Attributes
 * set length limits, mark which properties can be sorted on, and fix the order of properties in
 * JSON output. Password and the related query collections are left out of JSON.
 */
using Evmeto.AutomationPortal.Common.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class DatabaseConnection : ObjectBase
{
    [CanSort]
    [MaxLength(256)]
    [JsonConverter(typeof(JsonTrimConverter))]
    [JsonPropertyOrder(1)]
    public string Name { get; set; }

    [CanSort]
    [MaxLength(512)]
    [JsonPropertyOrder(2)]
    public string Description { get; set; }

    [JsonPropertyOrder(3)]
    public SqlAuthenticationType AuthenticationType { get; set; }

    [JsonPropertyOrder(4)]
    public bool Deleted { get; set; }

    [MaxLength(512)]
    [JsonPropertyOrder(5)]
    public string DataSource { get; set; }

    [CanSort]
    [MaxLength(512)]
    [JsonPropertyOrder(6)]
    public string InitialCatalog { get; set; }

    [CanSort]
    [MaxLength(512)]
    [JsonPropertyOrder(7)]
    public string Owner { get; set; }

    /// <summary>
    /// JsonIgnore keeps the password out of serialized JSON, though it stays on the object.
    /// </summary>
    [JsonIgnore]
    public string Password { get; set; }

    [JsonIgnore]
    public List<Query> Queries { get; set; }

    [MaxLength(512)]
    [JsonPropertyOrder(8)]
    public string UserId { get; set; }

    [CanSort]
    [JsonPropertyOrder(9)]
    public bool TrustServerCert { get; set; }

    [CanSort]
    [JsonPropertyOrder(10)]
    public bool ColumnEncryption { get; set; }

    /// <summary>
    /// NotMapped keeps this collection out of the database schema, so it is held only in memory.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public ICollection<QueryLink> QueryLinks { get; set; }

    [JsonIgnore]
    public static IList<string> SortableFields => CanSortAttribute.GetSortableFields<DatabaseConnection>();
}
