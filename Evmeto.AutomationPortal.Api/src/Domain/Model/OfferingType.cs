/*
 * Tells offering items apart from folder items, numbered from zero.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public enum OfferingType
{
    Offering = 0,
    Folder = 1
}
