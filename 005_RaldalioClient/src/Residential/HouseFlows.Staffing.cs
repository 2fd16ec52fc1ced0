/*
 * Builds the form specs for a site's staffing, a resident's own staff and funded hours, and a
 * house's team, and turns submitted form values back into save requests. StaffingFor and TeamFor
 * each choose a spec from the id and the context's site, house or resident, and return null when
 * nothing matches. SiteStaffingRequest and OwnStaffRequest read the same field keys that the specs
 * define, so renaming a key in one place means renaming it in the other. HoursLine and
 * OwnStaffLine render a resident's hours and staffing as one line of text.
 */
using System.Globalization;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>
/// Staffing and a house's team. A house's staffing is the site's and is
/// set on it, a resident's own staff are set on the resident there.
/// </summary>
public static partial class HouseFlows
{
    public sealed partial record Option(string Value, string Label);

    // ============================ staffing ============================

    private static Spec StaffingFor(string id, Ctx c)
    {
        var inv = CultureInfo.InvariantCulture;

        // The site spec needs both the matching id and a site whose viewer can set staffing.
        // Otherwise control falls through to the own-staff check.
        if (id == SiteStaffing && c.Site is { Viewer.CanSetStaffing: true } s)
        {
            // The manager field's value is written as "id|name", and SiteStaffingRequest splits it
            // at the bar. The budget field is empty when the site has none.
            return new Spec(id, "Staffing", s.Name, "Save staffing", new[]
            {
                new Field("min", Kind.Number, "Staff on the site at all times", true,
                          s.MinOnSite.ToString(inv),
                          Help: "Awake or asleep, across its houses. 1 to 20."),
                new Field("info", Kind.Warn,
                    "Staff booked with a resident who has their own staff do not count here. The site's roster lists every stretch with fewer.", false,
                    null, null, null, null, null, "info"),
                new Field(BudgetKey, Kind.Number, "Site's own hours a week", false,
                          s.WeeklyBudgetHours?.ToString(inv),
                          Placeholder: "None",
                          Help: "Whole staff hours, Monday to Sunday, added to the pool its shared residents fund. Leave it empty for none."),
                new Field(ManagerKey, Kind.Ref, "Residential manager", false,
                    s.ManagerUserId is { } mu ? mu.ToString(inv) + "|" + s.ManagerName : null,
                    RefSource: "managers", Placeholder: "Search staff",
                    Help: "Told in their To do list when the site's pool or a resident's goes over its hours. With none, the house leaders are."),
            }, false, "Staffing saved");
        }

        // This permission comes from the house's viewer, not the site's, and the context must
        // carry a resident.
        if (id == OwnStaff && c.House.Viewer.CanSetStaffing && c.Resident is { } r)
        {
            var own = r.OwnStaff;
            // Fields given this pair as WhenParent depend on the "support" radio holding "own".
            var whenOwn = ("support", "own");

            // With no own staff, the defaults are 1 awake by day, 0 awake at night and 1 asleep,
            // with night times from HouseStaffingRules. The From date defaults to
            // HourPoolRules.WeekOf the house's today.
            var fields = new List<Field>
            {
                new("support", Kind.Radio, "Staff", true,
                    own is not null ? "own" : SharedStaff,
                    Choices: new[] { new Option(SharedStaff, "Shared with the house"), new Option("own", "Their own staff") }),
                new(HoursKey, Kind.Number, "Hours funded a week", false,
                    r.Hours?.HoursPerWeek is { } hw ? HourPoolRules.Figure(hw) : null,
                    Help: "Staff hours, Monday to Sunday. Two staff for an hour use two. Sleepovers count. Shared hours join the site's pool.", Placeholder: "None", IsNullable: true),
                new(HoursFromKey, Kind.Date, "From", false,
                    Iso(r.Hours?.From ?? HourPoolRules.WeekOf(c.House.Today)), IsNullable: true),
                new("info", Kind.Warn,
                    "Their own staff count for them only, never for the site, and the roster lists every stretch they are short. It moves with them to another house. While they are away or out, they need nobody here.", false,
                    null, null, null, null, whenOwn, "info"),
                new("day",        Kind.Number, "Awake with them by day", true,  (own?.DayAwake ?? 1).ToString(inv),     Help: "0 to 4.", WhenParent: whenOwn),
                new("nightAwake", Kind.Number, "Awake at night",         true,  (own?.NightAwake ?? 0).ToString(inv), WhenParent: whenOwn, IsNullable: true),
                new("nightAsleep",Kind.Number, "Asleep at night",        true,  (own?.NightAsleep ?? 1).ToString(inv), WhenParent: whenOwn, IsNullable: true),
                new("from", Kind.Time, "Night from", true, Iso(own?.NightFrom ?? HouseStaffingRules.NightFromDefault), WhenParent: whenOwn, IsNullable: true),
                new("to",   Kind.Time, "Night to",   true, Iso(own?.NightTo   ?? HouseStaffingRules.NightToDefault), Help: "The next morning when it is earlier.", WhenParent: whenOwn, IsNullable: true),
                new("note", Kind.Area, "Note", false, own?.Note, Placeholder: "Funded 2:1 from 1 November", WhenParent: whenOwn),
            };
            // fs is the same list as fields, so adding to fs extends the spec's fields.
            var fs = fields;
            // A reason is asked for only when the resident has own staff now, and only while the
            // radio is set back to shared.
            if (own is not null)
                fs.Add(new("reason", Kind.Reason, "Why they share the house's staff again", true,
                    WhenParent: ("support", SharedStaff)));

            return new Spec(id, "Staffing", r.Name, "Save staffing", fs, false, "Staffing saved");
        }
        // The caller gets null here despite the non-nullable return type.
        return null!;
    }

    /// <summary>A resident's hours, with the change they go to on and what's owed then.</summary>
    public static string HoursLine(ResidentRowDto r) =>
        $"{(r.Hours?.HoursPerWeek is { } h ? HourPoolRules.Figure(h) + "h a week · " + (r.OwnStaff is { } o ? "Own staff, " + HourPoolRules.Ratio(o.DayAwake) : "Shared") : "Not set")}" +
        (r.Hours?.NextFrom is { } d ? $"; {(r.Hours.NextHoursPerWeek is { } nh ? HourPoolRules.Figure(nh) + "h" : "none")} from {d.ToString("d MMM", CultureInfo.InvariantCulture)}" : "");

    /// <summary>
    /// A null DTO, null Words or empty Words all read as shared. Otherwise only the first character
    /// is upper-cased, so "own staff" becomes "Own staff".
    /// </summary>
    public static string OwnStaffLine(OwnStaffDto? o) =>
        o is { Words.Length: > 0 } d ? char.ToUpperInvariant(d.Words[0]) + d.Words[1..] : "Shared with the house";

    public static SaveSiteStaffingRequest SiteStaffingRequest(IReadOnlyDictionary<string, string> v)
    {
        // An empty budget gives null, but text that doesn't parse gives 0, so "" becomes null and
        // "abc" becomes 0.
        int? budget = Text(BudgetKey) is not null ? Number(BudgetKey).GetValueOrDefault() : null;
        // The reference field's value is "id|name", so only the part before the bar is read as
        // the id. SetManager is always true, so an empty field clears the manager.
        int? managerId = int.TryParse(Text(ManagerKey)?.Split('|')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var m) ? m : null;

        // A missing or unparseable minimum is sent as 0. SetBudget is always true, so the budget
        // is sent even when it is null.
        return new()
        {
            MinOnSite = Number("min").GetValueOrDefault(),
            SetBudget = true,
            WeeklyBudgetHours = budget,
            SetManager = true,
            ManagerUserId = managerId,
        };

        // Missing keys and whitespace-only values both read as null, and values are trimmed.
        // Number builds on this helper.
        string? Text(string k) =>
            v.TryGetValue(k, out var x) && !string.IsNullOrWhiteSpace(x) ? x.Trim() : null;

        int? Number(string k) =>
            int.TryParse(Text(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    public static SaveOwnStaffRequest OwnStaffRequest(IReadOnlyDictionary<string, string> v)
    {
        // Only "own", after trimming, builds the own-staff request. Any other value, including a
        // missing one, builds the shared request with its reason.
        var input = Text("support") == "own"
            ? new SaveOwnStaffRequest
            {
                Own = true,
                DayAwake = Whole("day"), NightAwake = Whole("nightAwake"), NightAsleep = Whole("nightAsleep"),
                NightFrom = Clock("from"), NightTo = Clock("to"),
                Note = Text("note"),
            }
            : new SaveOwnStaffRequest { Own = false, Reason = Text("reason") };

        // Hours are set on both paths, so switching to or from own staff also saves the hours
        // fields.
        input.SetHours = true;
        var h = Text(HoursKey);
        // Empty hours give null and unparseable text gives -1. Under NumberStyles.Number with the
        // invariant culture, "7.5" reads as 7.5, and a comma is a thousands separator, so "1,000"
        // reads as 1000.
        input.HoursPerWeek = h is null ? null : decimal.TryParse(h, NumberStyles.Number, CultureInfo.InvariantCulture, out var hd) ? hd : -1;
        // The date must match yyyy-MM-dd exactly. Any other text, or an empty field, gives null.
        input.HoursFrom = DateTime.TryParseExact(Text(HoursFromKey), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var hf) ? hf : null;

        return input;

        string? Text(string k) =>
            v.TryGetValue(k, out var x) && !string.IsNullOrWhiteSpace(x) ? x.Trim() : null;

        // Missing or unparseable counts become 0 rather than null.
        int Whole(string k) =>
            int.TryParse(Text(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        // Only the hours and minutes of the parsed time are kept, so any seconds are dropped.
        TimeSpan? Clock(string k) =>
            TimeFieldText.TryParse(Text(k), out var t) ? new TimeSpan(t.Hours, t.Minutes, 0) : null;
    }

    /// <summary>
    /// Builds either the form to move a house to another team or the summary that brings the
    /// house's team up to date, choosing by id. Any other id gives null.
    /// </summary>
    private static Spec TeamFor(string id, Ctx c)
    {
        var h = c.House;
        var inv = CultureInfo.InvariantCulture;

        if (id == HouseTeam)
        {
            // Ids are written with the invariant culture so that the preselected
            // h.TeamId.ToString(inv) matches one of the choices.
            var teams = h.TeamChoices.Select(t => new Option(t.Id.ToString(inv), t.Name)).ToList();
            return new Spec(id, "Change the house team", h.Name, "Change team", new Field[]
            {
                new("team", Kind.Choice, "Team", true, h.TeamId.ToString(inv), Choices: teams,
                    Help: "A house shares the team of another house on its site, so one team holds the residents and staff of every house on it."),
                new("then", Kind.Warn,
                    "Then Residential brings the team up to date: everyone placed or working at its houses is in it, and nobody else but its leader. Anyone whose primary team was the old house team takes the new one.", false,
                    null, null, null, null, null, "info"),
            }, false, "House team changed");
        }

        if (id == HouseTeamKeep)
        {
            // With no plan, only the team and the houses that keep it are listed, and the team
            // counts as not up to date.
            var plan = h.TeamPlan;
            var items = new List<(string, string)>
            {
                ("Team", h.TeamName ?? ""),
                ("Kept by", string.Join(", ", h.TeamHouses)),
            };
            if (plan is not null)
            {
                // An empty add or remove list shows "Nobody" rather than an empty row.
                items.Add(("Adds", plan.Add.Count == 0 ? "Nobody" : string.Join(", ", plan.Add.Select(p => p.Name))));
                items.Add(("Takes out", plan.Remove.Count == 0 ? "Nobody" : string.Join(", ", plan.Remove.Select(p => p.Name))));
            }
            // Comparing with true makes a null plan count as not current.
            var current = plan?.UpToDate == true;

            // This field has no text of its own. It carries the label and value rows built above.
            var fs = new List<Field> { new("info", Kind.Warn, "", false, null, null, null, null, null, null, items) };
            if (current) fs.Add(new("warn", Kind.Warn, "The team is already up to date.", false, null, null, null, null, null, "ok"));
            else fs.Add(new("note", Kind.Warn,
                "Who stays: its leader, the residents placed at its houses today and the staff working there today. Anyone else is taken out, unless it is their only team.", false,
                null, null, null, null, null, "info"));

            // The title falls back to the house's name when the team has none, and current is
            // passed as the spec's last argument.
            return new Spec(id, "Bring the house team up to date", h.TeamName ?? h.Name, "Bring up to date", fs,
                false, "House team up to date", current);
        }

        // As in StaffingFor, an unmatched id returns null.
        return null!;
    }
}
