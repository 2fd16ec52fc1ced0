namespace EvtaRel.UI.Components;

/// <summary>
/// One place a pop-up can sit. The <see cref="Key"/> is the stable identifier that is stored; <see cref="Label"/>
/// is the text shown for it.
/// </summary>
public sealed record PopUpPlace(string Key, string Label);

/// <summary>The known pop-up places, in the order they are offered.</summary>
public static class PopUpPlaces
{
    /// <summary>
    /// Callers can pass these constants as the fallback to Key and Name. Name calls First, so it
    /// throws unless the fallback is itself a key in All.
    /// </summary>
    public const string BottomCentre = "bottom-centre";

    public const string BottomRight = "bottom-right";

    /// <summary>The places, in the order shown in the place picker.</summary>
    public static readonly IReadOnlyList<PopUpPlace> All =
    [
        new("top-left", "Top left"),
        new("top-centre", "Top centre"),
        new("top-right", "Top right"),
        new("upper-centre", "Upper centre"),
        new("centre", "Centre"),
        new("lower-centre", "Lower centre"),
        new("bottom-left", "Bottom left"),
        new(BottomCentre, "Bottom centre"),
        new(BottomRight, "Bottom right"),
    ];

    /// <summary>The stored key if it names a current place, otherwise <paramref name="fallback"/>.</summary>
    public static string Key(string? stored, string fallback) => All.FirstOrDefault(p => p.Key == stored)?.Key ?? fallback;

    /// <summary>The display name of <paramref name="key"/>, resolved the same way <see cref="Key"/> resolves it.</summary>
    public static string Name(string? key, string fallback) => All.First(p => p.Key == Key(key, fallback)).Label;
}
