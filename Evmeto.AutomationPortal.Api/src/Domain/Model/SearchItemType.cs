/*
 * Item kinds a search can return, covering services, offerings and wiki content.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public enum SearchItemType
{
  Service = 0,
  Offering = 1,
  OfferingFolder = 2,
  WikiDoc = 3,
  WikiFolder = 4,
}
