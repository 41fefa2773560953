/*
 * Request body for updating a field tied to an offering. Type is a plain int, not an enum. ListId
 * and QueryId are nullable, so a field may reference neither. The regex and its flags are separate
 * strings, and bool flags arrive as false when omitted.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateFieldResource
    {
        public bool ConfirmPassword { get; set; }

        public string DefaultValue { get; set; }

        public bool Deleted { get; set; }

        public string HelpText { get; set; }

        public bool IsQueryInput { get; set; }

        public int? ListId { get; set; }

        public bool Masked { get; set; }

        public string Name { get; set; }

        public int OfferingId { get; set; }

        public int? QueryId { get; set; }

        public string RegEx { get; set; }

        public string RegExFlags { get; set; }

        public bool ReadOnly { get; set; }

        public bool Required { get; set; }

        public int Type { get; set; }

        public string Value { get; set; }
    }
}
