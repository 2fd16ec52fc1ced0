using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using LegKind = Raldalio.Core.Roster.JourneyRules.LegKind;

namespace Raldalio.Client.Appointments;

/// <summary>The shift detail's mileage, as the page has it: the table's rows of words, the rules of
/// picking - when picks are unsent or incomplete (<see cref="Unsent"/>, <see cref="Wants"/>), and when a
/// shift offers the decision at all (<see cref="Decides"/>) - the words for a method and its options
/// (<see cref="Method"/>, <see cref="OptionKm"/>, <see cref="Status"/>), and the grouped places a shift
/// may have met at.</summary>
public static class DetailMileage
{
    /// <summary>Whether the shift offers the km decision: it has km options and a decide action.</summary>
    public static bool Decides(this ApptShiftDetailDto d) => d.KmOptions is not null && d.Actions?.DecideKm is not null;

    /// <summary>The card's table: a row per leg - an extra leg named for its decision, a manual leg as the
    /// manual figure, every other leg its route with its flag, its km and any deduction - and last the
    /// total, the client's share when seen as the client, else the km paid.</summary>
    public static IReadOnlyList<DetailKmRow> Rows(ApptMileageDto m, ApptShiftCardDto c, bool asClient)
    {
        // With alt address as the method, the place shown is the typed address's first comma part,
        // so "12 Rose St, Northside" reads "12 Rose St"; otherwise the shift's place, falling back
        // to "This shift".
        var at = m.Method is KmMethod.AltAddress && m.AltAddress is { Length: > 0 } a ? a.Split(',')[0].Trim() : DetailWords.Place(c) ?? "This shift";
        var rows = new List<DetailKmRow>();
        for (int i = 0; i < m.Legs.Count; i++)
        {
            var l = m.Legs[i];
            if (l.Kind == LegKind.Extra)
            {
                rows.Add(new DetailKmRow("Extra · " + ExtraWord(m.ExtraDecision), l.Km is { } e ? DetailWords.Figure(e) : "", "", DetailWords.Km(l.NetKm), false));
            }
            else if (l.Kind == LegKind.Manual)
            {
                rows.Add(new DetailKmRow("Manual figure", "", "", DetailWords.Km(l.NetKm), false));
            }
            else
            {
                rows.Add(new DetailKmRow(Path(m.Legs, i, at) + Note(l), l.Km is { } d ? DetailWords.Figure(d) : "–", l.DeductionKm > 0 ? "− " + DetailWords.Figure(l.DeductionKm) : "", DetailWords.Km(l.NetKm), false));
            }
        }
        // The client sees their share and the staff the km paid; either may be null, which shows
        // as a dash.
        decimal? shown = asClient ? m.ShareKm : m.KmPaid;
        // The share's own words, when given, replace the default total label.
        rows.Add(new DetailKmRow(m.ShareWords ?? "Total for this shift", "", "", shown is { } t ? DetailWords.Km(t) : "–", true));
        return rows;
    }

    private static string Path(IReadOnlyList<ApptLegDto> legs, int i, string at)
    {
        var l = legs[i];
        var name = Name(l.FromName);
        if (l.FromHome)
        {
            return "Home → " + at;
        }
        if (l.ToHome)
        {
            // A home-bound leg reads as leaving this shift's place only when a later shift leg
            // starts from home; otherwise it names the leg's own origin, since the worker left
            // from an earlier stop.
            return legs.Skip(i + 1).Any(x => x.Kind == LegKind.Shift && x.FromHome) ? at + " → Home" : (name ?? "Stop before") + " → Home";
        }
        return (name ?? "Stop before") + " → " + at;
    }

    /// <summary>
    /// Blank names become null so callers fall back to "Stop before"; any casing of "home" is
    /// written as "Home".
    /// </summary>
    private static string? Name(string? name) => string.IsNullOrWhiteSpace(name) ? null : string.Equals(name, "home", StringComparison.OrdinalIgnoreCase) ? "Home" : name;

    /// <summary>The leg's flag: '· pool car', else '· no place', else '· estimated', else nothing.</summary>
    private static string Note(ApptLegDto l) => l.PoolCar ? " · pool car" : l.NoPlace ? " · no place" : l.Estimated ? " · estimated" : "";

    /// <summary>The word for an extra leg's decision; 'claimed' while none is made.</summary>
    public static string ExtraWord(ExtraKmDecision? d) => d switch { ExtraKmDecision.Full => "approved", ExtraKmDecision.Part => "part approved", ExtraKmDecision.None => "declined", _ => "claimed" };

    /// <summary>Unsent picks: <paramref name="p"/> differs from what the shift decided - another method,
    /// a manual pick with a reason or another figure, an alt pick with a place id, another tapped place or
    /// another typed address, or, where extra km are claimed, another extra decision or part figure.</summary>
    public static bool Unsent(ApptKmOptionsDto k, DetailKmPicks p)
    {
        if (p.Method != k.Method)
        {
            return true;
        }
        // Any non-blank reason counts as unsent even when the figure matches the decided one,
        // since the decided options carry no reason to compare against.
        if (p.Method == KmMethod.Manual
            && (!string.IsNullOrWhiteSpace(p.Reason) || p.Manual != DecidedManual(k)))
        {
            return true;
        }
        // A chosen place id is always unsent; a tapped place or typed address is unsent only when
        // it differs from the decided one, and an empty typed address is not compared.
        if (p.Method == KmMethod.AltAddress
            && (p.Alt is not null || (p.AltTap is not null && p.AltTap != k.AltTapId) || (p.AltFound is { Length: > 0 } af && af != k.AltAddress)))
        {
            return true;
        }
        // Extra decisions only count as unsent when extra km were claimed; a part figure is
        // compared only while the pick is Part, so a stale part value under another decision is
        // ignored.
        return k.ExtraClaimedKm > 0 && (p.Extra != k.Extra || (p.Extra == ExtraKmDecision.Part && p.Part != k.ExtraApprovedKm));
    }

    /// <summary>What is missing from the picks before they may be saved - the words for the page's bar,
    /// or null when they are complete.</summary>
    public static string? Wants(DetailKmPicks p)
    {
        // Zero manual km is allowed, but a negative figure or a blank reason keeps the picks
        // incomplete.
        if (p.Method == KmMethod.Manual && (p.Manual is not { } m || m < 0 || string.IsNullOrWhiteSpace(p.Reason)))
        {
            return "Give the km and why";
        }
        if (p.Method == KmMethod.AltAddress && p.Alt is null && p.AltTap is null && p.AltFound is null)
        {
            return "Choose where they met";
        }
        // An empty or blank typed address still counts as a pick in progress, so this asks for a
        // search rather than a choice; a null AltFound falls to the check above.
        if (p.Method == KmMethod.AltAddress && p.Alt is null && p.AltTap is null && p.AltFound is not null && string.IsNullOrWhiteSpace(p.AltFound))
        {
            return "Find the address where they met";
        }
        // A part approval needs a positive figure: null, zero and negatives all ask for it.
        return p.Extra == ExtraKmDecision.Part && p.Part is not > 0 ? "Give the extra km approved" : null;
    }

    /// <summary>The detail's Save: the shift has km options without a pool car, a decide action with no
    /// reason against it, unsent picks, and nothing missing from them.</summary>
    public static bool Saves(this ApptShiftDetailDto d, DetailKmPicks p) => d.KmOptions is { PoolCar: false } k && d is { Actions.DecideKm.Why: null } && Unsent(k, p) && Wants(p) is null;

    /// <summary>The line under the grid's Save: 'Saving the km…' while it is in the air, else - once the
    /// picks differ from what was decided - what is missing and the method still paid by; null when there
    /// is nothing outstanding to say.</summary>
    public static string? Status(ApptKmOptionsDto k, DetailKmPicks p, bool saving) =>
        saving ? "Saving the km…"
            : !Unsent(k, p) ? null
            : Wants(p) is { } w ? w + " to save it: the km are still paid by " + Method(k.Method).ToLowerInvariant() + "." : "Not saved yet: the km are still paid by " + Method(k.Method).ToLowerInvariant() + ".";

    /// <summary>The manual option's km when manual is the decided method, else null.</summary>
    private static decimal? DecidedManual(ApptKmOptionsDto k) => k.Method == KmMethod.Manual ? k.Options.FirstOrDefault(o => o.Method == KmMethod.Manual)?.Km : null;

    /// <summary>The words for a method, as the picker's tiles word it.</summary>
    public static string Method(KmMethod m) => m switch { KmMethod.Direct => "Direct route", KmMethod.HomeBack => "Home and back", KmMethod.AltAddress => "Alt address", KmMethod.NoMiles => "No mileage", KmMethod.Likely => "Likely route", _ => "Manual" };

    /// <summary>An option's km as words, or '–' when it has none.</summary>
    public static string OptionKm(ApptKmOptionDto o) => o.Km is { } k ? DetailWords.Km(k) : "–";

    /// <summary>A tile's line under the figure: the option's own line, or - where the option cannot be
    /// taken and says why - the why.</summary>
    public static string OptionLine(ApptKmOptionDto o) => !o.Available && o.Why is { Length: > 0 } why ? why : o.Line;

    /// <summary>The places to choose from, grouped: the clients' places first, then offices, then all
    /// else, each in the list's own order; empty groups are left out.</summary>
    public static IReadOnlyList<(string Group, IReadOnlyList<ApptPlaceChoiceDto> Places)> PlaceGroups(IReadOnlyList<ApptPlaceChoiceDto> places)
    {
        // Both dwelling and non-dwelling child places form the clients' group; its heading turns
        // plural only when they belong to more than one person.
        var children = places.Where(p => p.Kind is ApptPlaceKind.DwellingChild or ApptPlaceKind.NonDwellingChild).ToList();
        return new[]
        {
            (children.Select(p => p.PersonId).Distinct().Count() > 1 ? "The clients' places" : "The client's places", (IReadOnlyList<ApptPlaceChoiceDto>)children),
            ("Offices", places.Where(p => p.Kind is ApptPlaceKind.Office).ToList()),
            ("Other places", places.Where(p => p.Kind is not (ApptPlaceKind.DwellingChild or ApptPlaceKind.NonDwellingChild or ApptPlaceKind.Office)).ToList()),
        }.Where(g => g.Item2.Count > 0).ToList();
    }

    /// <summary>A place's label for its button: its name before its address, unless the name is missing
    /// or is the address's first part; a place with no address shows its name.</summary>
    public static string PlaceLabel(ApptPlaceChoiceDto p) =>
        p.Address is not { Length: > 0 } a ? p.Name
            : a.Split(',')[0].Trim() is var street && !string.IsNullOrWhiteSpace(p.Name) && !string.Equals(p.Name.Trim(), street, StringComparison.OrdinalIgnoreCase)
                ? p.Name + ", " + a : a;

    extension(ApptShiftDetailDto d)
    {
        /// <summary>The kind of shift, which the km step's banner is for.</summary>
        public int Kind => d.Card.KindId;

        /// <summary>The km recorded, in words, with the method that paid them; null before any are.</summary>
        public string? KmWords => d.Mileage is { } m ? DetailWords.Km(m.KmPaid) + (m.Method is { } how ? " · " + Method(how).ToLowerInvariant() : "") : null;

        /// <summary>The stored legs as the table's rows; null when there are none.</summary>
        public IReadOnlyList<DetailKmRow>? KmBreakdown => d.Mileage is { Legs.Count: > 0 } m ? Rows(m, d.Card, d.AsClient) : null;
    }

    extension(ApptKmOptionDto o)
    {
        /// <summary>An offered method's name on its tile.</summary>
        public string Label => Method(o.Method);
    }

    /// <summary>An address already given: its words, then its address.</summary>
    public static string GivenLabel(ApptKmGivenDto g) => g.Words + ": " + g.Address;
}

/// <summary>A detail-view table row's words. <see cref="Total"/> is the totals row.</summary>
public sealed record DetailKmRow(string Leg, string Route, string Commute, string Km, bool Total);

/// <summary>The shift's mileage picks as the detail view has them: the method, a manual figure and its
/// reason, an alt place's id or tapped place, an extra leg's decision with its part figure, and
/// <see cref="AltFound"/>, a typed address to find.</summary>
public sealed record DetailKmPicks(KmMethod Method, decimal? Manual, string? Reason, int? Alt, string? AltTap, ExtraKmDecision? Extra, decimal? Part, string? AltFound = null);
