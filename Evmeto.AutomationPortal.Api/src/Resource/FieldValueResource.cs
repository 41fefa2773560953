/*
 * Carries one submitted field value by name and type; Value is left untyped, with an optional
 * timezone offset.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FieldValueResource
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string? TimezoneOffset { get; set; }

        public string Type { get; set; }

        public object? Value { get; set; }
    }
}
