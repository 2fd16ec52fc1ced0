namespace Raldalio.Core.Funding;

/// <summary>
/// The two off/on fields a payee form carries, resolved against what may set
/// them and what is stored.
/// </summary>
public static class PayeeFieldRules
{
    /// <summary>The GST-claimed flag. Where it may be set, its value is what
    /// was chosen; otherwise the save keeps the stored value, and a payee with
    /// nothing stored yet resolves to false.</summary>
    public static bool GstClaimed(bool requested, bool? stored, bool maySet) =>
        maySet ? requested : stored ?? false;

    /// <summary>"Pay direct". Where it may be changed, it follows the
    /// checkbox; otherwise the stored value is kept, and nothing stored
    /// means direct.</summary>
    public static bool PaidDirect(bool requested, bool? stored, bool mayChange) =>
        mayChange ? requested : stored ?? true;
}
