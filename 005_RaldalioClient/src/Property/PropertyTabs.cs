using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Property;

/// <summary>
/// One segment of the modal control. Owned widely as a value, so it is a record rather than a class.
/// </summary>
public sealed record PropertyTabItem(string Key, string Label, string Glyph);

/// <summary>
/// The page's segments, in the order they stand, with the labels the client shows.
/// </summary>
public static class PropertyTabs
{
    /// <summary>
    /// These keys are what gets remembered and compared in Pick and Primary, so renaming one loses
    /// the saved tab.
    /// </summary>
    public const string AllItems = "all";
    public const string Out = "out";
    public const string InStore = "instore";
    public const string Attention = "attention";
    public const string Cars = "cars";

    /// <summary>
    /// The order here is the order the segments stand in, and For keeps it.
    /// </summary>
    public static readonly PropertyTabItem[] All =
    [
        new PropertyTabItem(AllItems, "All", "box"),
        new PropertyTabItem(Out, "Out", "out"),
        new PropertyTabItem(InStore, "In store", "store"),
        new PropertyTabItem(Attention, "Needs attention", "alert"),
        new PropertyTabItem(Cars, "Cars", "car"),
    ];

    /// <summary>
    /// Whether the Property item reaches this person: holding the item page's permission with at least
    /// one of its segments allowed and live, or — failing that — the pool cars' own page.
    /// </summary>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        // A missing module set counts as every module switched on.
        var set = modules ?? ModuleSet.Everything;
        // View alone is not enough: at least one of its tabs must be switched on, or the page
        // would open empty.
        return (ModuleSurfaces.May(allAccess, holds, set, "PROPERTY_VIEW") && All.Any(t => TabOn(t.Key, set)))
            || (ModuleSurfaces.May(allAccess, holds, set, "PROPERTY_POOL_CARS") && TabOn(Cars, set));
    }

    /// <summary>
    /// The segments the given viewer may see, in order, with the switches applied. Without View only the
    /// pool cars' bookings remain — a person cannot be seated on a tab they may not open or shown empty ones.
    /// </summary>
    public static IReadOnlyList<PropertyTabItem> For(PropertyViewerDto viewer, ModuleSet? modules = null)
    {
        var set = modules ?? ModuleSet.Everything;
        // Without View the only candidate is Cars, and it can still be dropped if its module is
        // off.
        var tabs = viewer.CanView ? All : [All.Single(t => t.Key == Cars)];
        return tabs.Where(t => TabOn(t.Key, set)).ToList();
    }

    /// <summary>
    /// The remembered tab, falling back to the first of <see cref="For"/>'s tabs when the remembered one is
    /// not offered to this person.
    /// </summary>
    public static string Pick(PropertyViewerDto viewer, string key, ModuleSet? modules = null)
    {
        var offered = For(viewer, modules);
        // When nothing is offered, AllItems is still returned, so callers always get a key.
        return offered.Any(t => t.Key == key) ? key : offered.Count > 0 ? offered[0].Key : AllItems;
    }

    /// <summary>Whether a tab carries content at all, for the page's own modules.</summary>
    static bool TabOn(string tab, ModuleSet modules) => ModuleSurfaces.TabOn("property", tab, modules);

    /// <summary>"127 items · 41 out with 9 people and offices" — the live counts, which move as items are signed out.</summary>
    public static string MetaLine(PropertyIndex? index)
    {
        if (index is null) return "Reading the property";
        if (!index.Viewer.CanView) return index.Viewer.CanBook ? "Book a pool car, and see your bookings" : "The pool cars' bookings";
        var live = index.Live.ToList();
        var out0 = live.Where(i => i.Status == PropertyStatus.Out).ToList();
        // The count uses the same "p"/"o" keys as the People tab, so it matches that tab's row
        // count.
        var people = out0.Select(i => i.HolderUserId is { } p ? "p" + p : "o" + i.OfficeId).Distinct().Count();
        return $"{Plural(live.Count, "item")} · {out0.Count:N0} out with {people:N0} people and offices";
    }

    /// <summary>The primary action, by tab — or <c>null</c> where there is nothing to create.</summary>
    public static string? Primary(string tab, PropertyViewerDto viewer) => tab switch
    {
        Out when viewer.CanChange => "Issue",
        AllItems or InStore when viewer.CanChange => "Add item",
        Cars when viewer.CanBook => "Book a car",
        _ => null,
    };

    /// <summary>
    /// An unknown tab leaves an empty label, giving "Export the  list as it is filtered" with two
    /// spaces.
    /// </summary>
    public static string ExportTitle(string tab) =>
        "Export the " + (All.FirstOrDefault(t => t.Key == tab)?.Label ?? "").ToLowerInvariant() + " list as it is filtered";

    /// <summary>
    /// Only exactly one takes the singular, so 0 reads "0 items"; counts use thousands separators.
    /// </summary>
    public static string Plural(int n, string noun) => $"{n:N0} " + (n == 1 ? noun : noun + "s");
}
