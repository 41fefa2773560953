/*
 * Stores one piece of user feedback with its creation time, user, URL and text. All properties
 * except UniqueId are sortable.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class Feedback
    {
        [CanSort]
        [Column("ID")]
        public int Id { get; set; }

        [CanSort]
        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }

        [CanSort]
        public string User { get; set; }

        [CanSort]
        public string Url { get; set; }

        [CanSort]
        public string Text { get; set; }

        [Column("UniqueID")]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Rebuilt by reflection on every access and yields Id, Created, User, Url and Text.
        /// </summary>
        public static IList<string> SortableFields
            => CanSortAttribute.GetSortableFields<Feedback>();
    }

}
