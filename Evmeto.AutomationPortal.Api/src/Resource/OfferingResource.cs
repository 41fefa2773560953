namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Offering as returned to callers; Id, Created and Updated come from ObjectResourceBase.
    /// FavoriteId, FolderId and MobileActive are nullable, so each may come back as null.
    /// </summary>
    public class OfferingResource : ObjectResourceBase
    {
        /// <summary>
        /// On/off marker for if offering should be listed
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// AD group to check for members that can request and use the service
        /// </summary>
        public string AdSecurityGroup { get; set; }

        /// <summary>
        /// AD group to check for users that can approve the service
        /// </summary>
        public string AdApprovalGroup { get; set; }

        /// <summary>
        /// AD group to check for team members that can see all requests based on this offering
        /// </summary>
        public string AdTeamGroup { get; set; }

        /// <summary>
        /// Color to be used
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// The cost of running the offering
        /// </summary>
        public decimal CostSaved { get; set; }

        /// <summary>
        /// If the offering is deleted
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Any notes to go with the offering
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// If offering is users favourite
        /// </summary>
        public int? FavoriteId { get; set; }

        /// <summary>
        /// Id of offering folder
        /// </summary>
        public int? FolderId { get; set; }

        /// <summary>
        /// Icon to be used
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Should the offering show on the mobile app
        /// </summary>
        public bool? MobileActive { get; set; }

        /// <summary>
        /// Name of the offering as shown to users
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// User that created the offering
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// true | false
        /// </summary>
        public bool RequiresApproval { get; set; }

        /// <summary>
        /// true | false
        /// </summary>
        public bool RequiresExternalId { get; set; }

        /// <summary>
        /// Currently necessary for offering creation when no categories exist
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Name of the service the offering belongs to
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Any short tags you need to discern this item
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// How long it takes to deliver without the automation
        /// </summary>
        public int TimeSaved { get; set; }
    }

    /// <summary>
    /// Adds OfferingType so a mixed list can say whether each entry is an offering or a folder.
    /// OfferingDetailsResource declares its own OfferingType rather than deriving from this class.
    /// </summary>
    public class OfferingOrFolderResource : OfferingResource
    {
        /// <summary>
        /// 1 = Offering,
        /// 2 = Folder
        /// </summary>
        public Common.Domain.Model.OfferingType OfferingType { get; set; }
    }

    /// <summary>
    /// Full details of an offering containing the necessary structures for a form to be built
    /// </summary>
    public class OfferingDetailsResource : OfferingResource
    {
        /// <summary>
        /// 1 = Offering,
        /// 2 = Folder
        /// </summary>
        public Common.Domain.Model.OfferingType OfferingType { get; set; }

        /// <summary>
        /// keep the user on the request form so they can more requests of this style
        /// </summary>
        public bool StayOnRequest { get; set; }

        /// <summary>
        /// The fields associated with this offering, in the order they should be shown in forms
        /// </summary>
        public System.Collections.Generic.List<FieldResource> Fields { get; set; }

        /// <summary>
        /// Flag only; the markdown text itself is not part of this resource.
        /// </summary>
        public bool HasMarkdown { get; set; }
    }
}
