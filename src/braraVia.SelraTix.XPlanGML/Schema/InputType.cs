/*
 * Lists the input controls an attribute editor can offer, from checkboxes and text fields to
 * colour, layer, font and file pickers.
 */
namespace braraVia.SelraTix.XPlanGML.Schema
{
    public enum InputType
    {
        /// <summary>
        /// Members are numbered in declaration order from zero, so inserting one in the middle
        /// shifts every later number and changes the meaning of any stored integer.
        /// </summary>
        None,
        Checkbox,
        Option,
        Toggle,
        Ellipsis,
        Pickbutton,
        Text,
        Angle,
        Integer,
        Unit,
        UppercaseText,
        LowercaseText,
        Password,
        MultilineText,
        Currency,
        Date,
        Time,
        Percentage,
        Dropdown,
        Arrows,
        ACIColorList,
        TextStyles,
        PlotStyles,
        PlotstyleTables,
        Plotters,
        Fonts,
        Drives,
        Layers,
        DimensionStyles,
        ImageDropdown,
        ACIColors,
        Truecolor,
        Lineweight,
        Linetype,
        Folders,
        Files,
        TextCombo,
        AnglesCombo,
        IntegersCombo,
        DoublesCombo,
        UpperCaseCombo,
        LowerCaseCombo,
        Symbolnames,
        SymbolnamesCombo
    }
}
