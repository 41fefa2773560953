/*
 * Whether a wiki item is a document or a folder.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum WikiItemType
    {
        Document = 0,
        Folder = 1
    }
}
