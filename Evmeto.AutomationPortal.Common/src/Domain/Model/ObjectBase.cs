/*
 * Base class for entities with an integer key, created and updated timestamps in datetime columns,
 * and a UniqueId Guid. Id, Created and Updated count as sortable in every subclass.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class ObjectBase
    {
        [CanSort]
        [Column("ID")]
        public int Id { get; set; }

        [CanSort]
        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }

        [CanSort]
        [Column(TypeName = "datetime")]
        public DateTime Updated { get; set; }

        [Column("UniqueID")]
        public Guid UniqueId { get; set; }
    }
}
