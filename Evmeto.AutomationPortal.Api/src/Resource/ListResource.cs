/*
 * Types for returning a list. ListResource holds the list's text fields, deleted and in-use flags,
 * its values and links to offerings, and inherits Created from ObjectResourceBase. Three small
 * link types each carry an id and a name, one each for roots, services and offerings.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RootLinkResource
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class ServiceLinkResource
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class OfferingLinkResource
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Only the offering link type also carries a type, and its type comes from the common
        /// domain model.
        /// </summary>
        public Common.Domain.Model.OfferingType OfferingType { get; set; }
    }

    public class ListResource : ObjectResourceBase
    {
        public bool Deleted { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public string Owner { get; set; }

        public bool InUse { get; set; }

        public ICollection<ListValueResource> Values { get; set; }

        public ICollection<OfferingLinkResource> OfferingLinks { get; set; }
    }
}
