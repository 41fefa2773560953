/*
 * Records that a user marked a resource, given by ResourceId and ResourceType, as a favourite. Its
 * CanSort marks are read only by a direct GetSortableFields<Favorite> call, since it defines no
 * SortableFields property.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class Favorite
    {
        [CanSort]
        [Column("ID")]
        public int Id { get; set; }

        [CanSort]
        [Column("ResourceId")]
        public int ResourceId { get; set; }

        [CanSort]
        [Column("ResourceType")]
        public string ResourceType { get; set; }

        [CanSort]
        [Column("User")]
        public string User { get; set; }

        [Column("UniqueID")]
        public Guid UniqueId { get; set; }

    }
}
