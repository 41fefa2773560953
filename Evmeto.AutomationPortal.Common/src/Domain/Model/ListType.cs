/*
 * Names two ways of presenting a list: Radio or Select.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum ListType
    {
        Radio,
        Select,
    }
}
