/*
 * Lists the kinds of input controls, from single-line text and numbers to single and multiple
 * selection lists.
 */
namespace Briraria.Platform.PrintService.Requisites.Utils;

/// <summary>
/// Типы контролов
/// </summary>
public enum ControlType
{
    Text,
    TextArea,
    NumberInt,
    NumberDouble,
    Date,
    Checkbox,
    Switch,
    CheckboxList,
    RadioList,
    Select,
    MultipleSelect
}
