/*
 * Tells whether an offering entry is an offering or a folder.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum OfferingType
    {
        Offering,
        Folder
    }
}
