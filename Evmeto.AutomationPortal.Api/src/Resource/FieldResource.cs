/*
 * Describes one input field of an offering as exchanged with clients. It covers the field's type,
 * validation pattern and flags, display options, default and current value, and option list. It
 * also links to a database query, with its parameters and outputs.
 */
using System.Collections.Generic;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FieldResource : ObjectResourceBase
    {
        public bool ConfirmPassword { get; set; }

        public string? DefaultValue { get; set; }

        public string? HelpText { get; set; }

        public bool IsQueryInput { get; set; }

        public int? ListId { get; set; }

        public bool Masked { get; set; }

        public string Name { get; set; }

        public int OfferingId { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// QueryId holds only the key; Query can carry the whole query object alongside it.
        /// </summary>
        public int? QueryId { get; set; }

        public DbQueryResource? Query { get; set; }

        public string? RegEx { get; set; }

        public string? RegExFlags { get; set; }

        public bool ReadOnly { get; set; }

        public bool Required { get; set; }

        public FieldType Type { get; set; }

        /// <summary>
        /// Read-only and derived from Type through enum ToString, so it yields the member's name; a
        /// numeric value with no named member comes back as its digits.
        /// </summary>
        public string TypeName
        {
            get
            {
                return Type.ToString();
            }
        }

        public string? Value { get; set; }

        /// <summary>
        /// Declared non-nullable, unlike the other collections on this resource.
        /// </summary>
        public ICollection<ListValueResource> Values { get; set; }

        public ICollection<FieldParameterResource>? FieldParameters { get; set; }

        public ICollection<QueryParameterResource>? QueryParameters { get; set; }

        public ICollection<QueryOutputResource>? QueryOutputs { get; set; }
    }
}
