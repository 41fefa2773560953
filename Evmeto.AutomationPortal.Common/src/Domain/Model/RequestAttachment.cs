/*
 * Maps a file attached to a request field, holding its bytes, content type, name and creation
 * time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class RequestAttachment
{
    [Column("ID")] [CanSort] public int Id { get; set; }
    [Column("FieldID")] [CanSort] public int FieldId { get; set; }
    [Column("RequestID")] [CanSort] public int RequestId { get; set; }
    /// <summary>
    /// MaxLength with no length asks for the largest size the column type allows; default! only
    /// silences nullable warnings until the value is assigned.
    /// </summary>
    [MaxLength] public byte[] Content { get; set; } = default!;
    [CanSort] public string ContentType { get; set; } = default!;

    [Column(TypeName = "datetime")]
    [CanSort]
    public DateTime Created { get; set; }

    [CanSort] public string Name { get; set; } = default!;
}
