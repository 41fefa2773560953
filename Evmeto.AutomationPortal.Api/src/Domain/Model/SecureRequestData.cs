/*
 * Maps a stored value for one field of one request; most Column attributes spell the ID suffix in
 * capitals to match the table's column names.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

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
