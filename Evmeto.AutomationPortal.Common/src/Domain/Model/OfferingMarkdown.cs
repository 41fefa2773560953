/*
 * Maps the markdown title and text shown for an offering, one record per offering.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class OfferingMarkdown
{
    /// <summary>
    /// The key is the offering's own id, so an offering has at most one markdown record.
    /// </summary>
    [Key]
    [Column("OfferingID")]
    public int OfferingId { get; set; }

    public string? Title { get; set; }
    public string? Text { get; set; }
    [Column("UniqueID")] public Guid UniqueId { get; set; }

    [JsonIgnore]
    public Offering? Offering { get; set; }
}
