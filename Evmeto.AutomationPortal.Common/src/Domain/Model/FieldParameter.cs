/*
 * Links a named query parameter to a field name within one Query, with a Deleted flag. The Query
 * navigation is kept out of JSON.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class FieldParameter
    {
        [Column("ID")]
        public int Id { get; set; }

        [Column("QueryID")]
        public int QueryId { get; set; }
        [JsonIgnore]
        public virtual Query Query { get; set; }

        public string ParameterName { get; set; }
        public bool Deleted { get; set; }
        public string FieldName { get; set; }

        [Column("UniqueID")]
        public Guid UniqueId { get; set; }
    }
}
