/*
 * One entry in a list: timestamps, value text, description, owning list id, a position number and
 * a deleted flag. Id is nullable, so a value can be carried without one.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ListValueResource
    {
        public int? Id { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public int ListId { get; set; }

        public int Order { get; set; }

        public bool Deleted { get; set; }
    }
}
