/*
 * Payload for creating a field on an offering. It holds the name, a type as a raw integer, default
 * and current values, help text, and a regex with flags. It also holds masked, read-only,
 * required, confirm-password and query-input flags. ListId and QueryId are nullable, so a field
 * need not point to a list or a query.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFieldResource
    {
        public bool ConfirmPassword { get; set; }

        public string DefaultValue { get; set; }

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
