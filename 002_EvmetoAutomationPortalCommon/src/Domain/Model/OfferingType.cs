namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Whether an entry is an offering or a folder that holds offerings.
    /// </summary>
    public enum OfferingType
    {
        Offering,
        Folder,

        // Other names for an offering that is not a folder.
        Item = Offering,
        Standard = Offering,
        Request = Offering,
        ServiceRequest = Offering,
        Unknown = Offering
    }
}
