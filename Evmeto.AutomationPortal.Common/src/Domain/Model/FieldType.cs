using System;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Numbers are given explicitly because stored fields refer to them; do not reorder or
    /// renumber.
    /// </summary>
    public enum FieldType
    {
        TextBox = 0,
        DateTime = 1,
        CheckBox = 2,
        ListSingleSelection = 3,
        ListMultipleSelection = 4,
        RadioButton = 5,
        Date = 6,
        Time = 7,
        TextArea = 8,
        TableSingleSelection = 9,
        TableMultipleSelection = 10,
        Hidden = 11,
        FileAttachment = 12,
        TableDisplayOnly = 13,
        SecureTextBox = 14,
        // Display-only text and heading, which hold no answer; a field filled by a custom query.
        Paragraph = 15,
        Header = 16,
        CustomField = 17
    }
}
