
namespace Raldalio.Client.Offline.Items;

/// <summary>
/// One held item, ready for a surface that shows a list of them: the same <c>HeldItemView</c>
/// a surface already knows how to present, with its other fields laid out alongside it.
/// </summary>
public sealed record HeldItemRow(HeldItemView Item, string Whose, string Detail, string FirstLine);
