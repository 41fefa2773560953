/*
 * Two list display styles, radio or select, numbered from zero.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public enum ListType
{
    Radio = 0,
    Select = 1,
}
