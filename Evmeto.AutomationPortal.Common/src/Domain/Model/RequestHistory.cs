using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// One entry in a request's history, mapped to a database view rather than a table.
    /// </summary>
    public class RequestHistory
    {
        [CanSort]
        [Column("ID")]
        public int Id { get; set; }
        [CanSort]
        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }
        [MaxLength(512)]
        public string Description { get; set; }
        [CanSort]
        [MaxLength(512)]
        public string User { get; set; }
        [CanSort]
        [MaxLength(512)]
        public string Action { get; set; }
        /// <summary>
        /// Request, Integration, etc
        /// </summary>
        public ActionType ActionType { get; set; }
        [Column("RequestID")]
        public int RequestId { get; set; }
        [Column("UniqueID")]
        public Guid UniqueId { get; set; }
        /// <summary>
        /// Navigation property to the corresponding <see cref="Request"/>. Unused because the <see cref="RequestHistory"/> 
        /// is a database view and not a table.
        /// </summary>
        public Request Request { get; set; }
        [MaxLength(128)]
        public string RequestState { get; set; }

        /// <summary>
        /// Only properties marked CanSort are listed here, for checking requested sort columns.
        /// </summary>
        public static IList<string> SortableFields => CanSortAttribute.GetSortableFields<RequestHistory>();
    }
}
