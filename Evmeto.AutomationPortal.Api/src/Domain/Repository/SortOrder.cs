/*
 * Sort direction with two values: Ascending or Descending.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public enum SortOrder
{
    Ascending,
    Descending
}
