using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Agreements;

/// <summary>
/// Agreements centre's tab strip, and the counts that read as small numbers in it — pure so the strip's
/// reasons and its figures are checked without a screen. A tab shows to anyone who may reach it, by one of
/// the Agreements keys; a section's number follows what that section holds. The meta line under the strip
/// is the counts as a sentence, built here.
/// </summary>
public static class AgreementsCentreTabs
{
    /// <summary>The keys a position is given for Agreements.</summary>
    public static readonly string[] AnyAgreementsKey =
        ["AGREEMENTS_VIEW", "AGREEMENTS_AUTHOR", "AGREEMENTS_SEND"];

    /// <summary>Whether a position may reach Agreements at all.</summary>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null) =>
        For(allAccess, holds, modules).Count > 0;

    /// <summary>Every section, in the order the strip draws them.</summary>
    public static IReadOnlyList<AgreementsCentreTabItem> All =>
    [
        new(AgreementsCentreTab.Templates, "templates", "Templates", "the outline and the document, side by side", "outline"),
        new(AgreementsCentreTab.Clauses, "clauses", "Clause library", "fixed prose, held once and pointed at", "quote"),
        new(AgreementsCentreTab.Submit, "submit", "Send to NASC", "signed agreements, and whether they have gone", "send"),
    ];

    /// <summary>
    /// The sections a position may reach. Templates and the clause library need viewing or authoring, so a
    /// read-only position reaches both; the send sheet needs viewing or the right to send to NASC.
    /// </summary>
    public static IReadOnlyList<AgreementsCentreTabItem> For(bool allAccess, Func<string, bool> holds,
        ModuleSet? modules = null)
    {
        // With no module set given, every module counts as switched on, so only the keys decide.
        var set = modules ?? ModuleSet.Everything;
        // A section opens when any one of the listed keys passes; the keys are alternatives, not
        // all required.
        bool May(params string[] keys) => keys.Any(key => ModuleSurfaces.May(allAccess, holds, set, key));

        // Two gates, both needed: a key that reaches the section, and the agreements module having
        // that tab on. The strip keeps the order of All.
        return All.Where(t => t.Key switch
        {
            AgreementsCentreTab.Submit => May("AGREEMENTS_VIEW", "AGREEMENTS_SEND"),
            _ => May("AGREEMENTS_VIEW", "AGREEMENTS_AUTHOR"),
        } && ModuleSurfaces.TabOn("agreements", t.RouteKey, set)).ToList();
    }

    /// <summary>One section by its key, or the first when the key is unknown.</summary>
    public static AgreementsCentreTabItem Item(string routeKey) =>
        All.FirstOrDefault(t => t.RouteKey == routeKey) ?? All[0];

    /// <summary>
    /// A section's number, as drawn in its strip, or null while the counts are not read. Templates reads the
    /// active templates; the library reads the active clauses; the send sheet reads only those not yet sent
    /// to NASC.
    /// </summary>
    public static string? CountText(AgreementsCentreTab tab, SaHubCountsDto? counts) => counts is null
        ? null
        : (tab switch
        {
            AgreementsCentreTab.Templates => counts.TemplatesActive,
            AgreementsCentreTab.Clauses => counts.ClausesActive,
            _ => counts.Unsent,
        }).ToString("N0");

    /// <summary>
    /// The counts as the line drawn under the strip, per section. Until the figures are read this says so
    /// rather than showing a number.
    /// </summary>
    public static string MetaLine(AgreementsCentreTab tab, SaHubCountsDto? counts)
    {
        // Null means the counts are not read yet, which is not the same as zero; a zero count
        // still gets a number.
        if (counts is null) return "Reading the agreement templates, the clause library and the send list";
        // Template totals add active and archived, so 3 active and 2 archived reads "5 templates ·
        // 3 active, 2 archived". The send sheet's wording assumes the counts are scoped to the
        // caller's organisation.
        return tab switch
        {
            AgreementsCentreTab.Templates =>
                $"{Plural(counts.TemplatesActive + counts.TemplatesArchived, "template")} · {counts.TemplatesActive:N0} active, {counts.TemplatesArchived:N0} archived · " +
                $"across {Plural(counts.ServiceTypes, "service type")}",
            AgreementsCentreTab.Clauses =>
                $"{Plural(counts.ClausesTotal, "clause")} · {counts.ClausesActive:N0} active · {Plural(counts.Placeholders, "placeholder")} in 4 groups",
            _ => $"{Plural(counts.Unsent, "signed agreement")} not yet sent · {counts.SignedTotal:N0} signed in your organisation"
        };
    }

    /// <summary>The section's own action at the right of its toolbar, or null when it has none.</summary>
    public static (string Label, string Title)? Primary(AgreementsCentreTab tab) => tab switch
    {
        AgreementsCentreTab.Templates => ("New template", "Start a template for a service type and agreement type"),
        AgreementsCentreTab.Clauses => ("New clause", "Write a clause for the library"),
        _ => null,
    };

    /// <summary>The export button's caption, per section — each downloads its own sheet.</summary>
    public static string ExportTitle(AgreementsCentreTab tab) => tab switch
    {
        AgreementsCentreTab.Templates => "Export this template's outline, in the order it is showing",
        AgreementsCentreTab.Clauses => "Export the clause library, in the order it is showing",
        _ => "Export the agreements this list is showing, in the order it is showing them",
    };

    /// <summary>
    /// Only exactly one takes the singular, so zero reads "0 templates". N0 groups thousands, so
    /// 1234 reads "1,234".
    /// </summary>
    private static string Plural(int n, string noun) => $"{n:N0} {noun}{(n == 1 ? string.Empty : "s")}";
}
