using System.Text.RegularExpressions;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Search;

/// <summary>
/// Turns a record number typed into the palette into the links that go to it: either a bare
/// <c>#id</c>, offered under every kind, or <c>&lt;kind&gt; [#]id</c>, offered under the
/// named kind only.
/// </summary>
public static partial class RecordIdLinks
{
    /// <summary>The id used to build a sample route when checking whether a target is offered.</summary>
    private const string SampleId = "1";

    /// <summary>
    /// Also holds other names the typed kind may use; the link still routes through this target.
    /// </summary>
    public sealed record Target(string Kind, string Centre, Func<string, string> Route, params string[] Also);

    /// <summary>A record to open and the target it opens under.</summary>
    public sealed record Link(OpenRecord Record, Target Target)
    {
        /// <summary>
        /// The route is rebuilt from the record id on each read.
        /// </summary>
        public string Route => Target.Route(Record.Id);
    }

    /// <summary>
    /// The record kinds a number can be opened as, with the centre each belongs to.
    /// </summary>
    public static readonly IReadOnlyList<Target> Targets =
    [
        // A person answers to its client and staff names too.
        new("Person", "people", id => $"/people/{id}", "Client", "Staff member", "Staff"),
        new("Shift", "appointments", id => RosterLinks.Shift($"s{id}")),
        new("House", "residential", id => $"/residential/{id}"),
        new("Site", "residential", id => $"/residential/site/{id}"),
        new("Team", "teams", id => $"/teams?team={id}"),
        new("Position", "admin", id => $"/admin?tab=positions&position={id}"),
        new("Access request", "admin", id => $"/admin?tab=positions&request={id}"),
        new("Property item", "property", id => $"/property?item={id}"),
        new("Form", "forms", id => $"/forms?form={id}"),
        new("Survey", "forms", id => $"/forms?tab=surveys&survey={id}"),
        new("Mail merge", "comms", id => $"/comms?tab=sent&send={id}"),
        new("Letter", "comms", id => $"/comms?tab=merge&letter={id}"),
        new("Payment information", "funding", id => $"/funding?tab=payments&payee={id}"),
        new("Claim run", "payments", id => $"/payments?tab=generate&run={id}"),
    ];

    /// <summary>The links for a query: either a bare hash-id, or <c>&lt;kind&gt; [#]id</c>.</summary>
    public static IReadOnlyList<Link> For(
        string? term,
        IReadOnlySet<string> centres,
        ModuleSet? modules = null,
        ModuleLookups? owners = null)
    {
        if (string.IsNullOrWhiteSpace(term)) { return Array.Empty<Link>(); }

        // Trimmed so that leading or trailing spaces do not defeat the anchored patterns.
        var typed = term.Trim();
        // Only targets the modules let the user open are offered.
        var visible = Targets.Where(t => Offered(t, modules, owners)).ToList();

        // A bare `#id` carries no kind, so it is offered under every visible target.
        var bare = HashId().Match(typed);
        if (bare.Success)
        {
            // A bare id ignores every other name and labels each link with the target's own kind.
            return [.. Open(visible, bare.Groups["id"].Value, centres)];
        }

        // Otherwise the typed kind is matched against each target's kind and its other names.
        var kindId = KindId().Match(typed);
        if (kindId is not { Success: true })
        {
            return Array.Empty<Link>();
        }

        // Collapsed to single lowercase spaces so "SHIFT  " and "shift" compare alike.
        var word = Words(kindId.Groups["kind"].Value);
        // One letter would name too many kinds, so it yields nothing.
        if (word.Length < 2) { return Array.Empty<Link>(); }
        var id = kindId.Groups["id"].Value;

        var links = new List<Link>();
        foreach (var target in visible)
        {
            // The first name that matches wins, so for a person "Person" is tried before "Client",
            // "Staff member" and "Staff".
            var recognised = new[] { target.Kind }.Concat(target.Also).FirstOrDefault(w =>
                Names(Words(w), word));
            // A target needs both the module check and the caller's centres to be offered.
            if (recognised is not null && centres.Contains(target.Centre))
            {
                // "Staff" is shown as "Staff member".
                links.Add(new(new OpenRecord(recognised == "Staff" ? "Staff member" : recognised, id), target));
            }
        }
        return links;
    }

    /// <summary>
    /// Whether the typed words name the kind: the kind starts with them, and either equals them
    /// or the last typed word stops short of, or completes, the kind's word at that position.
    /// </summary>
    private static bool Names(string kind, string typed)
    {
        // Ordinal is enough because both sides are already lowercased by Words.
        if (!kind.StartsWith(typed, StringComparison.Ordinal)) { return false; }
        if (kind.Length == typed.Length) { return true; }
        // For "staff mem" against "staff member", the second words differ, so it names the kind;
        // "staff" equal to the first word of "staff member" names it as well.
        var typedWords = typed.Split(' ');
        // Assumes typed has no more words than kind, which holds since kind starts with typed.
        return kind.Split(' ')[typedWords.Length - 1].StartsWith(typedWords[typedWords.Length - 1], StringComparison.Ordinal);
    }

    private static IEnumerable<Link> Open(IEnumerable<Target> targets, string id, IReadOnlySet<string> centres) =>
        targets.Where(t => centres.Contains(t.Centre)).Select(t => new Link(new OpenRecord(t.Kind, id), t));

    /// <summary>
    /// A target is offered when both its record kind and a sample of its route are open under
    /// the given modules; with no modules, every target is.
    /// </summary>
    private static bool Offered(Target target, ModuleSet? modules, ModuleLookups? owners) => modules is null
        || (ModuleRouteGuard.ForRecord(target.Kind, modules, owners: owners) == RouteAnswer.Open
            && ModuleRouteGuard.ForRoute(target.Route(SampleId), modules, owners: owners) == RouteAnswer.Open);

    /// <summary>
    /// The regex allows only letters and spaces in the kind, so splitting on spaces is the only
    /// normalising needed.
    /// </summary>
    private static string Words(string text)
        => string.Join(' ', text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// At most 18 digits, so the id always fits in a 64-bit integer.
    /// </summary>
    [GeneratedRegex(@"^#\s*(?<id>\d{1,18})$")]
    private static partial Regex HashId();

    /// <summary>
    /// Liberal — the kind is read leniently and checked against the targets after matching, so
    /// an unrecognised word simply shows nothing.
    /// </summary>
    [GeneratedRegex(@"^(?<kind>[A-Za-z][A-Za-z ]*?)\s*#?\s*(?<id>\d{1,18})$")]
    private static partial Regex KindId();
}
