/*
 * Stores one log entry with its level, event id, category, message and stack trace. All properties
 * except StackTrace and UniqueId are sortable.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class Log
    {
        [CanSort]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// SQL Server datetime keeps about 3 ms precision. The context's converter tags values read
        /// back as UTC.
        /// </summary>
        [CanSort]
        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }

        [CanSort]
        public string LogMessage { get; set; }

        [CanSort]
        public int LogLevel { get; set; }

        [CanSort]
        public int EventId { get; set; }
        public string StackTrace { get; set; }

        [CanSort]
        public string Category { get; set; }

        [Column("UniqueID")]
        public Guid UniqueId { get; set; }

        public static IList<string> SortableFields
            => CanSortAttribute.GetSortableFields<Log>();
    }
}
