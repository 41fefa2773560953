/*
 * Describes a stored database connection and serializes its fields to JSON in a fixed order.
 * Password, Queries and QueryLinks are left out of JSON, and QueryLinks is not mapped by Entity
 * Framework.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.Model
{
    public class DatabaseConnection : ObjectBase
    {
        [CanSort]
        [JsonPropertyOrder(1)]
        public string Name { get; set; }

        [CanSort]
        [JsonPropertyOrder(2)]
        public string Description { get; set; }

        [JsonPropertyOrder(3)]
        public SqlAuthenticationType AuthenticationType { get; set; }

        [JsonPropertyOrder(4)]
        public bool Deleted { get; set; }

        [JsonPropertyOrder(5)]
        public string DataSource { get; set; }

        [CanSort]
        [JsonPropertyOrder(6)]
        public string InitialCatalog { get; set; }

        [CanSort]
        [JsonPropertyOrder(7)]
        public string Owner { get; set; }

        /// <summary>
        /// Kept out of JSON in both directions, so a client payload cannot set it or read it.
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }

        [JsonIgnore]
        public List<Query> Queries { get; set; }

        [JsonPropertyOrder(8)]
        public string UserId { get; set; }

        /// <summary>
        /// Because it is NotMapped, EF never loads or saves it, and it stays null unless code
        /// assigns it.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public ICollection<QueryLink> QueryLinks { get; set; }

        /// <summary>
        /// Recomputed by reflection on each read. It gives Name, Description, InitialCatalog and
        /// Owner, plus any sortable public properties inherited from ObjectBase.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields
        {
            get { return CanSortAttribute.GetSortableFields<DatabaseConnection>(); }
        }
    }
}
