using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Funding;

/// <summary>One tab, the key it answers to when it is put in the address bar, and a
/// word about what is on it - the word is what a link can say before it is followed,
/// so the reader knows which fraction of the section is one click away.
///
/// <para>The glyph names an icon the shell already draws for the same thing
/// elsewhere, so the tab row reads as the second face of one menu and not a third
/// invented here.</para>
///
/// <para><see cref="Keys"/> lists the rights that open this tab.</para></summary>
public sealed record FundingCentreTabItem(
    FundingCentreTab Key, string RouteKey, string Label, string Note,
    string[] Keys, string Glyph);

/// <summary>Which tabs a person may open, and whether they may open the section at all.
///
/// Written apart from the component so the decision is something the tests can hold.</summary>
public static class FundingCentreTabs
{
    /// <summary>The grants that put the whole section in front of a person: viewing
    /// it, managing it, or seeing and handling everyone's claims.</summary>
    public static readonly string[] AnyFundingKey =
    {
        "SERVICES_FUNDING_VIEW", "SERVICES_FUNDING_MANAGE",
        "SERVICE_CLAIMS_VIEW_ALL", "SERVICE_CLAIMS_MANAGE",
    };

    /// <summary>The contractor register - kept by the people who manage the funding.</summary>
    public static readonly string[] RegisterKey = { "SERVICES_FUNDING_MANAGE" };

    /// <summary>Whether the section is open to this person at all: a funding or review
    /// right they may use, and at least one tab left to show them.</summary>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        // When no module set is passed, every module counts as switched on. The section needs a
        // usable right and also a tab that survives the module filter, because a right whose tabs
        // are all switched off would open an empty section.
        var set = modules ?? ModuleSet.Everything;
        return (AnyFundingKey.Any(key => ModuleSurfaces.May(allAccess, holds, set, key))
                    || ReviewKey.Any(key => ModuleSurfaces.May(allAccess, holds, set, key)))
            && For(allAccess, holds, set).Count > 0;
    }

    /// <summary>The tabs in position order, already filtered to what this person holds
    /// and to what the tenant has switched on. Every tab filters on its own keys rather
    /// than inheriting the section's overall entry check - that is the point of having
    /// more than one tab.</summary>
    public static IReadOnlyList<FundingCentreTabItem> For(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        var set = modules ?? ModuleSet.Everything;
        // A tab is shown only when both tests pass: the person may use one of its keys, and the
        // tenant has that tab's route key switched on under "funding".
        return Offered(allAccess, holds, set).Where(x => x.Item2 && ModuleSurfaces.TabOn(
            "funding", x.Item1.RouteKey, set)).Select(x => x.Item1).ToList();
    }

    /// <summary>Every tab in position order, with whether this person may use one of
    /// its rights.</summary>
    private static IReadOnlyList<(FundingCentreTabItem, bool)> Offered(
        bool allAccess, Func<string, bool> holds, ModuleSet set)
    {
        // A tab opens when any one of its keys may be used. A tab does not need every key it
        // lists.
        bool Any(string[] keys) => keys.Any(key => ModuleSurfaces.May(allAccess, holds, set, key));

        // This array's order is the order the tabs are displayed in. ReviewKey and AdjustKey are
        // declared further down the class. Static fields are initialised in text order, but this
        // array is built on each call, so those fields are already set when it reads them.
        return new[]
        {
            (new FundingCentreTabItem(FundingCentreTab.Overview, "overview", "Funding overview",
                "allocation and spend", AnyFundingKey, "ring"), Any(AnyFundingKey)),
            (new FundingCentreTabItem(FundingCentreTab.Claims, "claims", "Processed claims",
                "paid and pending", AnyFundingKey, "receipt"), Any(AnyFundingKey)),
            (new FundingCentreTabItem(FundingCentreTab.Review, "review", "Review",
                "waiting on a manager or Finance", ReviewKey, "review"), Any(ReviewKey)),
            (new FundingCentreTabItem(FundingCentreTab.Adjust, "adjust", "Adjust funding",
                "move money between accounts", AdjustKey, "transfer"), Any(AdjustKey)),
            (new FundingCentreTabItem(FundingCentreTab.Contractors, "contractors", "Contractors",
                "who is paid", RegisterKey, "people"), Any(RegisterKey)),
            (new FundingCentreTabItem(FundingCentreTab.Payments, "payments", "Payment information",
                "how they are paid", RegisterKey, "bank"), Any(RegisterKey)),
            (new FundingCentreTabItem(FundingCentreTab.History, "history", "History",
                "who changed the money", AnyFundingKey, "clock"), Any(AnyFundingKey)),
        };
    }

    /// <summary>A count as the overview and the money list's header show it, spelled
    /// once so they cannot disagree. <c>null</c> while unknown - the strip holds its
    /// face rather than saying something false.</summary>
    public static string? CountText(int? visible, int? total)
    {
        // An unknown count returns null instead of "0", so the strip never shows a false zero.
        if (visible is not { } v)
        {
            return null;
        }

        // The total appears only when it differs from the visible count, so 12 of 40 reads "12 of
        // 40" and 40 of 40 reads "40". N0 follows the current culture's digit grouping.
        return total is { } t && t != v ? $"{v:N0} of {t:N0}" : v.ToString("N0");
    }

    /// <summary>The right to move funding between accounts.</summary>
    public static readonly string[] AdjustKey = { "SERVICES_FUNDING_ADJUST" };

    /// <summary>Both halves of the approval: the manager's and Finance's.</summary>
    public static readonly string[] ReviewKey = { "SERVICES_FUNDING_REVIEW", "SERVICES_FUNDING_FINANCE" };
}
