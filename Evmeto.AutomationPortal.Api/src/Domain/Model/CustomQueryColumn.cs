/*
 * Pairs a column name with its value as two strings.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model
{
    public class CustomQueryColumn
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
