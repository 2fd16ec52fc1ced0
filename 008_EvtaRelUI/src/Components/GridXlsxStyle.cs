/*
 * Cell styles for a spreadsheet export. Money2 is another name for MoneyTwoPlace.
 */
namespace EvtaRel.UI.Components;

public enum GridXlsxStyle
{
    Plain,
    Header,
    Group,
    Title,
    TwoPlaces,
    GroupTwoPlaces,
    Note,
    Money,
    MoneyBold,
    MoneyTwoPlace,
    MoneyTwoPlaceBold,
    Money2 = MoneyTwoPlace,
}
