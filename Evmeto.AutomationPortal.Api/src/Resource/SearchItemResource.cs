/*
 * One search hit: a title, an id, a SearchItemType, and a nullable ServiceId, so a hit may carry
 * no service.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class SearchItemResource
    {
        public string Title { get; set; }
        public int Id { get; set; }
        public int? ServiceId { get; set; }
        public SearchItemType Type { get; set; }
    }
}
