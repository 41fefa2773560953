using Evmeto.AutomationPortal.Api.Domain.Query;

using Microsoft.AspNetCore.Mvc;

using OfferingType = Evmeto.AutomationPortal.Common.Domain.Model.OfferingType;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Bound from the query string; each name below is nested under the prefix of the property that
    /// holds this object.
    /// </summary>
    public class OfferingFilterResource : ObjectFilterResourceBase
    {
        /// <summary>
        /// On/off marker for if offering should be listed
        /// </summary>
        [FromQuery(Name = "active")]
        public BoolFilter Active { get; set; }

        /// <summary>
        /// The cost of running the offering
        /// </summary>
        [FromQuery(Name = "costSaved")]
        public DecimalFilter CostSaved { get; set; }

        /// <summary>
        /// Any notes to go with the offering
        /// </summary>
        [FromQuery(Name = "description")]
        public LongStringFilter Description { get; set; }

        /// <summary>
        /// Id of offering folder
        /// </summary>
        [FromQuery(Name = "folderId")]
        public NullableIdFilter FolderId { get; set; }

        /// <summary>
        /// Show this offering on mobile
        /// </summary>
        [FromQuery(Name = "mobileActive")]
        public NullableBoolFilter MobileActive { get; set; }

        /// <summary>
        /// Name of the offering as shown to users
        /// </summary>
        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }

        /// <summary>
        /// User that created the offering
        /// </summary>
        [FromQuery(Name = "owner")]
        public StringFilter Owner { get; set; }

        /// <summary>
        /// true | false
        /// </summary>
        [FromQuery(Name = "requiresExternalId")]
        public BoolFilter RequiresExternalId { get; set; }

        /// <summary>
        /// Currently necessary for offering creation when no categories exist
        /// </summary>
        [FromQuery(Name = "serviceId")]
        public IdFilter ServiceId { get; set; }

        /// <summary>
        /// Any short tags you need to discern this item
        /// </summary>
        [FromQuery(Name = "tag")]
        public StringFilter Tag { get; set; }

        /// <summary>
        /// How long it takes to deliver without the automation
        /// </summary>
        [FromQuery(Name = "timeSaved")]
        public IntFilter TimeSaved { get; set; }

        /// <summary>
        /// The security, team and approval group filters all use the same GroupFilter type.
        /// </summary>
        [FromQuery(Name = "adSecurityGroup")]
        public GroupFilter AdSecurityGroup { get; set; }

        [FromQuery(Name = "adTeamGroup")]
        public GroupFilter AdTeamGroup { get; set; }

        [FromQuery(Name = "adApprovalGroup")]
        public GroupFilter AdApprovalGroup { get; set; }

        /// <summary>
        /// Nested filter on the owning service; it binds under "service", so its name filter is
        /// kept apart from the offering's own "name".
        /// </summary>
        [FromQuery(Name = "service")]
        public OfferingServiceFilterResource Service { get; set; }
    }

    /// <summary>
    /// Filters on the service an offering belongs to; only its name can be filtered.
    /// </summary>
    public class OfferingServiceFilterResource
    {
        /// <summary>
        /// Lower-case property name; binding goes by the "name" key given here, not by the C# name.
        /// </summary>
        [FromQuery(Name = "name")]
        public StringFilter name { get; set; }
    }
}
