/*
 * Lists the request state names as string constants and maps the state lookup entity, keyed by the
 * state's text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class RequestState
    {
        public const string New = "New";
        public const string InProgress = "In Progress";
        public const string PendingApproval = "Pending Approval";
        public const string Approved = "Approved";
        public const string Rejected = "Rejected";
        public const string Closed = "Closed";
        public const string Complete = "Complete";
        public const string Failed = "Failed";
        public const string Any = "Any";

        /// <summary>
        /// Primary key of at most 128 characters, the same limit as RequestHistory.RequestState.
        /// </summary>
        [Key]
        [MaxLength(128)]
        public string Value { get; set; }
    }
}
