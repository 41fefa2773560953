/*
 * Kinds of item a SearchItem can be, held in its Type property.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum SearchItemType
    {
        Service,
        Offering,
        OfferingFolder,
        WikiDoc,
        WikiFolder
    }
}
