/*
 * Carries one search hit: title, id, optional service id and item type.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class SearchItem
{
    public string Title { get; set; }
    public int Id { get; set; }
    public int? ServiceId { get; set; }
    public SearchItemType Type { get; set; }
}
