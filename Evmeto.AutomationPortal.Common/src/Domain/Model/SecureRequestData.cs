/*
 * Maps one stored value of a request field, tying RequestId and FieldId to a value string, with
 * each column name set explicitly.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class SecureRequestData
    {
        [Column("ID")]
        public int Id { get; set; }
        [Column("RequestID")]
        public int RequestId { get; set; }
        [Column("FieldID")]
        public int FieldId { get; set; }
        [Column("Value")]
        public string Value { get; set; }
        [Column("UniqueID")]
        public Guid UniqueId { get; set; }
    }
}
