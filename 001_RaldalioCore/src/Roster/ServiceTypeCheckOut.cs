using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

/// <summary>
/// What ends a shift for one service type. Each of the four facts is a settings row
/// of its own, keyed by a prefix and the service type's id; a fact with no usable row
/// falls back to this install's global roster settings.
/// </summary>
public static class ServiceTypeCheckOut
{
    /// <summary>The shift itself ends the look-back period.</summary>
    public const int ThisShift = 0;

    /// <summary>The longest look-back, in days.</summary>
    public const int MaxDays = 31;

    /// <summary>
    /// One value of the service type's check-out. The four are four keys, not one
    /// composite: an override edits one and inherits the rest.
    /// </summary>
    public enum Fact
    {
        DocumentWhen,
        DocumentKind,
        DocumentDays,
        Routines,
    }

    /// <summary>Every fact, in declaration order.</summary>
    public static readonly IReadOnlyList<Fact> Facts = Enum.GetValues<Fact>();

    /// <summary>
    /// The key prefix any of the four is one row under — a prefix and the id, not a pair.
    /// </summary>
    public static string Prefix(Fact fact) => fact switch
    {
        Fact.DocumentWhen => "TypeDocWhen.",
        Fact.DocumentKind => "TypeDocKind.",
        Fact.DocumentDays => "TypeDocDays.",
        Fact.Routines => "TypeRoutines.",
        _ => throw new ArgumentOutOfRangeException(nameof(fact)),
    };

    /// <summary>One fact's key — prefix, then the id, culture-free.</summary>
    public static string Key(Fact fact, int serviceTypeId)
        => Prefix(fact) + serviceTypeId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// A key back to its fact and the id it carries. <c>null</c> for any other key, and
    /// for one whose tail is not an id.
    /// </summary>
    public static (Fact Fact, int ServiceTypeId)? Parse(string key)
    {
        // Facts run in declaration order and no prefix here begins another, so at most one fact
        // can match a key.
        foreach (var fact in Facts)
        {
            var prefix = Prefix(fact);
            // Ordinal, so a prefix in different case is not this fact's key; NumberStyles.None
            // then refuses a sign, spaces or separators, so "TypeDocDays.-3" or "TypeDocDays. 7"
            // gives null rather than an id.
            if (key.StartsWith(prefix, StringComparison.Ordinal)
                && int.TryParse(
               key.AsSpan(prefix.Length),
               System.Globalization.NumberStyles.None,
               System.Globalization.CultureInfo.InvariantCulture,
               out var id))
            {
                return (fact, id);
            }
        }

        // A key under another prefix, or one whose tail overflows an int or is empty, lands here
        // too.
        return null;
    }

    /// <summary>Whether the category is QUAVAVAN or its setup.</summary>
    public static bool Quavavan(ServiceCategory category)
        => category is ServiceCategory.QUAVAVAN or ServiceCategory.QUAVAVANSetup;

    /// <summary>
    /// The check-out a service type with no row of its own gets. A QUAVAVAN type takes the
    /// global documentation timing with either kind, this shift only, and routines
    /// answered; every other type takes the global settings as they are, without routines.
    /// </summary>
    public static Rule Seed(ServiceCategory category, RosterSettings s)
        => Quavavan(category)
            ? new Rule(s.CheckOutDocumentation, AttendanceDocumentNeed.JournalOrNote, ThisShift, Routines: true)
            : new Rule(
                s.CheckOutDocumentation,
                AttendanceWindows.NeedOf(s.DocumentationKind, serviceSide: category == ServiceCategory.SIL),
                s.DocumentationLookBackDays,
                Routines: false);

    /// <summary>
    /// The check-out that applies to a service type on a shift that ended that day: each
    /// fact from its row in effect on that day where it has one, else from the seed.
    /// </summary>
    public static Rule On(
        IReadOnlyCollection<Raldalio.Core.Entities.Tenant.Roster.ApptSetting> rows,
        int serviceTypeId,
        ServiceCategory category,
        RosterSettings s,
        DateTime date)
    {
        // Each fact is looked up on its own, so one row in effect that day overrides only that
        // fact and the other three still come from the seed.
        int? Row(Fact fact)
            => WorkKindSettings.RowOn(rows, Key(fact, serviceTypeId), date);

        // The seed is built even when all four rows exist, since any row may turn out unusable.
        var seed = Seed(category, s);

        // A row whose value names nothing is the same as none: the seed is what the
        // type gets, rather than a value clamped into range.
        var when = Row(Fact.DocumentWhen) is { } w && Enum.IsDefined((AttendanceDocumentation)(byte)Math.Clamp(w, 0, 255))
            ? (AttendanceDocumentation)(byte)w
            : seed.When;
        // The clamp keeps the byte cast from wrapping: without it 256 would read as 0 and pass as
        // a defined value; clamped to 255 it fails and the seed applies.
        var needed = Row(Fact.DocumentKind) is { } k && Enum.IsDefined((AttendanceDocumentNeed)(byte)Math.Clamp(k, 0, 255))
            ? (AttendanceDocumentNeed)(byte)k
            : seed.Needs;
        // Out of range falls back rather than clamping, so 40 becomes the seed's days, not 31.
        var days = Row(Fact.DocumentDays) is { } dy && dy is >= ThisShift and <= MaxDays ? dy : seed.Days;
        // Any nonzero row means routines on, though RangeProblem accepts only 0 or 1 when a value
        // is entered.
        var routines = Row(Fact.Routines) is { } rt ? rt != 0 : seed.Routines;

        // A Rule is a record, so two rules built from the same facts compare equal.
        return new Rule(when, needed, days, routines);
    }

    /// <summary>
    /// The strictest of several rules: the strictest documentation timing, the narrowest
    /// kind, the shortest period, and routines when any asks for them.
    /// </summary>
    public static Rule Stricter(IEnumerable<Rule> rules)
        => rules.Aggregate((a, b) => new Rule(
            (AttendanceDocumentation)(byte)Math.Max((byte)a.When, (byte)b.When),
            Narrower(a.Needs, b.Needs),
            Math.Min(a.Days, b.Days),
            a.Routines || b.Routines));

    /// <summary>
    /// Journal beats Note beats Either; two different values where neither is Journal or Note fall
    /// through to the first.
    /// </summary>
    private static AttendanceDocumentNeed Narrower(AttendanceDocumentNeed a, AttendanceDocumentNeed b)
        => a == b ? a
            : a == AttendanceDocumentNeed.Journal || b == AttendanceDocumentNeed.Journal ? AttendanceDocumentNeed.Journal
            : a == AttendanceDocumentNeed.Note || b == AttendanceDocumentNeed.Note ? AttendanceDocumentNeed.Note
            : a;

    /// <summary>
    /// The rule for a shift run under a work kind: a kind that waives the check-out note
    /// makes the documentation not required; any other kind leaves the rule as it is.
    /// </summary>
    public static Rule OnShift(Rule rule, Entities.Tenant.Roster.ApptWorkKind? kind)
        => kind?.NoCheckOutNote == true ? rule with { When = AttendanceDocumentation.NotRequired } : rule;

    /// <summary>
    /// One fact of a <see cref="Rule"/>, as the integer its key carries. The routines
    /// fact is 0 or 1.
    /// </summary>
    public static int ValueOf(Rule rule, Fact fact) => fact switch
    {
        Fact.DocumentWhen => (byte)rule.When,
        Fact.DocumentKind => (byte)rule.Needs,
        Fact.DocumentDays => rule.Days,
        Fact.Routines => rule.Routines ? 1 : 0,
        _ => throw new ArgumentOutOfRangeException(nameof(fact)),
    };

    /// <summary>
    /// The plain line for a bad value of a fact, or <c>null</c> where the value is valid.
    /// </summary>
    public static string? RangeProblem(Fact fact, int value) => fact switch
    {
        Fact.DocumentWhen when !Enum.IsDefined((AttendanceDocumentation)(byte)Math.Clamp(value, 0, 255))
            => "Choose Not required, Can be written after check-out, or Before check-out.",

        Fact.DocumentKind when !Enum.IsDefined((AttendanceDocumentNeed)(byte)Math.Clamp(value, 0, 255))
            => "Choose a journal entry, a note, or either.",

        Fact.DocumentDays when value is < ThisShift or > MaxDays
            => $"Choose this shift, or 1 to {MaxDays} days.",

        Fact.Routines when value is not (0 or 1)
            => "Routines at check-out are on or off.",

        _ => null,
    };

    /// <summary>One sentence for the rule in force.</summary>
    public static string Words(Rule rule)
    {
        // With no documentation required the timing, kind and period say nothing, so only routines
        // are named.
        if (rule.When == AttendanceDocumentation.NotRequired)
        {
            return rule.Routines ? "No note or journal entry · routines answered" : "No note or journal entry";
        }

        var when = rule.When == AttendanceDocumentation.BeforeCheckOut ? "Before check-out" : "After check-out allowed";
        // Days 0 reads "written this shift", 1 reads "in the last day", and 7 reads "in the last 7
        // days".
        var period = rule.EachShift ? "written this shift" : rule.Days == 1 ? "in the last day" : $"in the last {rule.Days} days";
        return $"{when} · {AttendanceWindows.NeedWords(rule.Needs)} {period}"
            + (rule.Routines ? " · routines answered" : "");
    }

    /// <summary>What ends a service type's shifts, every fact of it — value equality.</summary>
    public sealed record Rule(AttendanceDocumentation When, AttendanceDocumentNeed Needs, int Days, bool Routines)
    {
        /// <summary>The shift itself ends the period.</summary>
        public bool EachShift => Days == ThisShift;
    }
}
