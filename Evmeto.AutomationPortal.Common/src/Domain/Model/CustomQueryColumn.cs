/*
 * Pairs a column name with its value, both held as strings.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class CustomQueryColumn
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
