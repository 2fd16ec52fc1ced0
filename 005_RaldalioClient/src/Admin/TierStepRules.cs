using Raldalio.Client.People;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Admin;

/// <summary>
/// Where a hierarchy's tiers sit on the seven-point scale — top of the tree is 1, bottom is 7.
/// </summary>
/// <remarks>
/// A tier named for a band takes that band's step; one named for anything else is placed by
/// its position in the order — top is 1, bottom is 7, and the ones between are spread evenly
/// across the scale in the order given.
/// </remarks>
public static class TierStepRules
{
    /// <summary>The top of the scale.</summary>
    public const int Top = 1;

    /// <summary>The bottom of the scale.</summary>
    public const int Bottom = 7;

    /// <summary>The step for a tier by name — a band its own, anything else its place in the order.</summary>
    public static int Step(string name, int fromTop, int count)
        => BandNamed(name) is { } band ? AuthorityBandRules.Step(band) : Spread(fromTop, count);

    /// <summary>
    /// The step for position <paramref name="fromTop"/> of <paramref name="count"/>, where <c>0</c> is
    /// the top of the order — <c>1</c> then, and <c>7</c> at the bottom, with the ones between spread
    /// evenly across the whole scale.
    /// </summary>
    /// <remarks>
    /// A single tier is the whole hierarchy and reports at <c>1</c>.
    /// </remarks>
    public static int Spread(int fromTop, int count)
    {
        // A count of zero or one gives the top, so the division below never divides by zero.
        if (count <= 1) return Top;
        // An out-of-range position is held at the nearest end rather than placed off the scale.
        var at = Math.Clamp(fromTop, 0, count - 1);
        // For four tiers the raw steps are 0, 2, 4 and 6, giving 1, 3, 5 and 7; for five tiers 1.5
        // and 4.5 round away from zero to give 1, 3, 4, 6 and 7.
        return Top + (int)Math.Round(at * (Bottom - Top) / (double)(count - 1), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The band a name refers to — <see cref="AuthorityLevel.Administration"/> for
    /// <c>"Administration"</c>, the band whose label matches otherwise, or <c>null</c> when
    /// the name matches none of them.
    /// </summary>
    /// <remarks>
    /// Reads the labels <see cref="AuthorityOption"/> gives, ignoring a trailing <c>" and up"</c>.
    /// </remarks>
    public static AuthorityLevel? BandNamed(string name)
    {
        var words = (name ?? string.Empty).Trim();
        // Only the one trailing " and up" is removed, so "Management and up" resolves to
        // Management.
        if (words.EndsWith(" and up", StringComparison.OrdinalIgnoreCase))
            words = words[..^" and up".Length].TrimEnd();
        if (words.Length == 0) return null;

        // Checked separately because Administration has no entry in AuthorityOption.All.
        if (string.Equals(words, "Administration", StringComparison.OrdinalIgnoreCase))
            return AuthorityLevel.Administration;

        return AuthorityOption.All.FirstOrDefault(a => string.Equals(a.Label, words, StringComparison.OrdinalIgnoreCase))?.Level;
    }
}
