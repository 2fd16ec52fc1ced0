using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// The settings behind the work-kinds page: each fact of a type can change from a date, and the
/// type's own columns are the fallback.
/// </summary>
public static class WorkKindSettings
{
    /// <summary>
    /// One setting for each fact a<c>WorkKind</c> carries, a type's own ID at the end of the
    /// key: <c>KindBillable.3 = 1</c>.
    /// </summary>
    public enum Fact
    {
        /// <summary>Whether a shift of this type is paid.</summary>
        Paid,

        /// <summary>Where a shift of this type takes its pay code from.</summary>
        PayFrom,

        /// <summary>The type's own pay code.</summary>
        PayCode,

        /// <summary>Whether a shift of this type is billed.</summary>
        Billable,

        /// <summary>How a shift of this type is checked in on the phone.</summary>
        CheckIn,

        /// <summary>Whether a shift of it measures the distance between the clicks against the
        /// client's place.</summary>
        MeasuresPlace,

        /// <summary>What one click's travel and km are worked out from:
        /// <c>WorkKmPolicy</c>.</summary>
        Km,

        /// <summary>Whether a shift of this type claims km and travel as its own.</summary>
        Travel,

        /// <summary>Whether a shift of this type is free of the no-time penalty.</summary>
        NoTimePenalty,

        /// <summary>Whether this is the type the app's Tick button records medication
        /// under.</summary>
        MedicationTick,
    }

    /// <summary>
    /// Parse walks this list. A fact added to the enum also needs an arm in Prefix and ColumnOf, or
    /// those throw for it.
    /// </summary>
    public static readonly IReadOnlyList<Fact> Facts = Enum.GetValues<Fact>();

    /// <summary>Ahead of the ID, so a key parses by its prefix and a stray suffix is refused
    /// rather than read as a type with no facts.</summary>
    public const string PayCodePrefix = "KindPayCode.";

    /// <summary>
    /// Every prefix ends in a dot, so none is the start of another. That means a key matches at
    /// most one fact, and the order Parse tries them in does not change the answer.
    /// </summary>
    public static string Prefix(Fact fact) => fact switch
    {
        Fact.Paid => "KindPaid.",
        Fact.PayFrom => "KindPayFrom.",
        Fact.PayCode => PayCodePrefix,
        Fact.Billable => "KindBillable.",
        Fact.CheckIn => "KindCheckIn.",
        Fact.MeasuresPlace => "KindMeasuresPlace.",
        Fact.Km => "KindKm.",
        Fact.Travel => "KindTravel.",
        Fact.NoTimePenalty => "KindNoTimePenalty.",
        Fact.MedicationTick => "KindMedicationTick.",
        _ => throw new ArgumentOutOfRangeException(nameof(fact)),
    };

    /// <summary>
    /// The invariant culture writes the ID in plain digits whatever the server's culture. For
    /// example, Key(Billable, 3) gives "KindBillable.3".
    /// </summary>
    public static string Key(Fact fact, int kindId) =>
        Prefix(fact) + kindId.ToString(CultureInfo.InvariantCulture);

    /// <summary>Which fact and which type a setting's key names, or null for any key that is not
    /// one of these. Tried in<see cref="Facts"/>'s order.</summary>
    public static (Fact Fact, int KindId)? Parse(string key)
    {
        foreach (var fact in Facts)
        {
            var prefix = Prefix(fact);
            // NumberStyles.None accepts digits only. "KindPaid.-3", "KindPaid. 3", "KindPaid.3x",
            // an empty suffix and an ID too large for int are all refused.
            if (key.StartsWith(prefix, StringComparison.Ordinal)
                && int.TryParse(key.AsSpan(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var id))
                return (fact, id);
        }
        // Keys of other settings kept in the same table end up here.
        return null;
    }

    /// <summary>The newest value for <paramref name="key"/> whose<c>EffectiveFrom</c> day has
    /// arrived by <paramref name="date"/>. Null where the table has nothing for it on that
    /// day.</summary>
    public static int? RowOn(IEnumerable<ApptSetting> rows, string key, DateTime date)
    {
        // Only dates are compared for being due, so a row effective later today already counts
        // today. Among due rows the later full EffectiveFrom wins, and on an exact tie the first
        // one met stays.
        ApptSetting? due = null;
        foreach (var row in rows)
            if (row.Key == key && row.EffectiveFrom.Date <= date.Date
                && (due is null || row.EffectiveFrom > due.EffectiveFrom))
                due = row;
        // Null here lets ValueOn fall back to the type's column.
        return due?.IntValue;
    }

    /// <summary>The reading a type's columns give for <paramref name="fact"/>, as a number, so a
    /// fact is read without knowing which column holds it.</summary>
    public static int ColumnOf(ApptWorkKind kind, Fact fact) => fact switch
    {
        Fact.Paid => kind.Paid ? 1 : 0,
        Fact.PayFrom => (int)kind.PayCodeFrom,
        // The type has no pay code column to fall back on.
        Fact.PayCode => 0,
        Fact.Billable => kind.Billable ? 1 : 0,
        Fact.CheckIn => (int)kind.CheckIn,
        Fact.MeasuresPlace => 1,
        Fact.Km => (int)kind.KmPolicy,
        Fact.Travel => kind.TravelApplies ? 1 : 0,
        // No column of their own: without a row these read as off.
        Fact.NoTimePenalty or Fact.MedicationTick => 0,
        _ => throw new ArgumentOutOfRangeException(nameof(fact)),
    };

    /// <summary>What <paramref name="fact"/> is for this kind on <paramref name="date"/>:
    /// <see cref="RowOn"/> winning, the column the floor.</summary>
    public static int ValueOn(ApptWorkKind kind, Fact fact, IEnumerable<ApptSetting> rows,
        DateTime date) => RowOn(rows, Key(fact, kind.Id), date) ?? ColumnOf(kind, fact);

    /// <summary>A<c>WorkKind</c> whose facts are what they were on <paramref name="date"/>.
    /// Makes its own copy, so the kind handed in is left as it was.</summary>
    public static ApptWorkKind On(ApptWorkKind kind, IEnumerable<ApptSetting> rows, DateTime date)
    {
        // The rows are read once, because ValueOn walks them again for each of the six facts. A
        // deferred query would otherwise run six times.
        var loaded = rows as IReadOnlyCollection<ApptSetting> ?? rows.ToList();
        // Only CheckIn, Paid, Billable, PayFrom, Km and Travel are taken as dated. Every other
        // property is copied from the kind as it stands.
        return new ApptWorkKind
        {
            Id = kind.Id,
            Name = kind.Name,
            Category = kind.Category,
            Colour = kind.Colour,
            CheckIn = (WorkCheckIn)ValueOn(kind, Fact.CheckIn, loaded, date),
            OnLeave = kind.OnLeave,
            Paid = ValueOn(kind, Fact.Paid, loaded, date) != 0,
            Billable = ValueOn(kind, Fact.Billable, loaded, date) != 0,
            PayCodeFrom = (WorkPayCodeFrom)ValueOn(kind, Fact.PayFrom, loaded, date),
            KmPolicy = (WorkKmPolicy)ValueOn(kind, Fact.Km, loaded, date),
            TravelApplies = ValueOn(kind, Fact.Travel, loaded, date) != 0,
            ClientRule = kind.ClientRule,
            AtHouse = kind.AtHouse,
            CountsTowardSite = kind.CountsTowardSite,
            CanRepeat = kind.CanRepeat,
            ChangedFreely = kind.ChangedFreely,
            TravelInside = kind.TravelInside,
            NoCheckOutNote = kind.NoCheckOutNote,
            DoneAtHome = kind.DoneAtHome,
            ShownToClient = kind.ShownToClient,
            OnTheDayCorrections = kind.OnTheDayCorrections,
            SortOrder = kind.SortOrder,
            IsActive = kind.IsActive,
            CreatedAt = kind.CreatedAt,
            CreatedBy = kind.CreatedBy,
            ModifiedAt = kind.ModifiedAt,
            ModifiedBy = kind.ModifiedBy,
        };
    }

    /// <summary>What the org can add: Supervision and Meeting are one type each, made by the
    /// app.</summary>
    public static readonly IReadOnlyList<WorkCategory> Addable =
    [
        WorkCategory.Support,
        WorkCategory.Sleepover,
        WorkCategory.Coordination,
        WorkCategory.Review,
        WorkCategory.StaffTime,
    ];

    /// <summary>What is wrong with <paramref name="value"/> for <paramref name="fact"/>, or null
    /// where it fits.</summary>
    public static string? RangeProblem(Fact fact, int value) => fact switch
    {
        Fact.Paid or Fact.Billable or Fact.MeasuresPlace or Fact.Travel
            or Fact.NoTimePenalty or Fact.MedicationTick =>
            value is 0 or 1 ? null : "Choose Yes or No.",
        Fact.CheckIn => Enum.IsDefined((WorkCheckIn)value) ? null
            : "Choose how a shift is checked in.",
        Fact.PayFrom => Enum.IsDefined((WorkPayCodeFrom)value) ? null
            : "Choose where the pay code comes from.",
        Fact.Km => Enum.IsDefined((WorkKmPolicy)value) ? null
            : "Choose how km is worked out.",
        Fact.PayCode => value >= 0 ? null
            : "Choose one of the organisation's pay codes.",
        _ => null,
    };

    /// <summary>What stops a paid type that takes its pay code from itself being saved without
    /// one, or null.</summary>
    public static string? PaidWithoutCode(bool paid, WorkPayCodeFrom from, int payCode) =>
        paid && from == WorkPayCodeFrom.Kind && payCode <= 0
            ? "A paid type with a pay code of its own needs one. Choose it, or say the code comes from the client's funding."
            : null;

    /// <summary>The type an organisation starts from for each addable behaviour.</summary>
    public static ApptWorkKind Starter(WorkCategory category) => category switch
    {
        WorkCategory.Support => Make(category, WorkCheckIn.Phone, WorkOnLeave.OpensForCover,
            WorkKmPolicy.Routed, WorkClientRule.Required),
        WorkCategory.Sleepover => Make(category, WorkCheckIn.Phone, WorkOnLeave.OpensForCover,
            WorkKmPolicy.Routed, WorkClientRule.Required),
        WorkCategory.Coordination => Make(category, WorkCheckIn.None, WorkOnLeave.Removed,
            WorkKmPolicy.ClaimedOnly, WorkClientRule.Required),
        WorkCategory.Review => Make(category, WorkCheckIn.None, WorkOnLeave.Removed,
            WorkKmPolicy.Routed, WorkClientRule.Required),
        WorkCategory.StaffTime => Make(category, WorkCheckIn.Phone, WorkOnLeave.Removed,
            WorkKmPolicy.Routed, WorkClientRule.None),
        _ => throw new ArgumentOutOfRangeException(nameof(category),
            "Supervision and Meeting are one type each, made by the app."),
    };

    /// <summary>
    /// Every starter is paid, not billed, takes its pay code from the type and claims no travel. Id
    /// and Name are left at their defaults. With no pay code yet, PaidWithoutCode refuses to save
    /// it until one is chosen.
    /// </summary>
    private static ApptWorkKind Make(WorkCategory category, WorkCheckIn checkIn,
        WorkOnLeave onLeave, WorkKmPolicy km, WorkClientRule clients) => new()
        {
            Category = category,
            CheckIn = checkIn,
            OnLeave = onLeave,
            Paid = true,
            Billable = false,
            PayCodeFrom = WorkPayCodeFrom.Kind,
            KmPolicy = km,
            TravelApplies = false,
            ClientRule = clients,
        };

    /// <summary>The behaviour a type is built from, as the kinds page names it.</summary>
    public static string BehaviourName(WorkCategory category) => category switch
    {
        WorkCategory.Support => "Support shift",
        WorkCategory.Sleepover => "Sleepover",
        WorkCategory.Coordination => "Coordination",
        WorkCategory.Review => "Support review",
        WorkCategory.StaffTime => "Staff time",
        WorkCategory.Supervision => "Supervision",
        WorkCategory.Meeting => "Meeting",
        _ => category.ToString(),
    };

    /// <summary>What a shift of the behaviour means. Sentence case, with its full stop; empty for a
    /// behaviour with no description.</summary>
    public static string BehaviourWhy(WorkCategory category) => category switch
    {
        WorkCategory.Support => "Support for a client, on their service line.",
        WorkCategory.Sleepover =>
            "A night at a client's: drawn as a night, and paid as a sleepover on a public holiday.",
        WorkCategory.Coordination => "Coordination for a client, mostly away from them.",
        WorkCategory.Review => "A review of a client's support.",
        WorkCategory.StaffTime => "Time that is not for a client: training, meetings, administration.",
        WorkCategory.Supervision =>
            "A supervision: two named people, the staff member and the supervisor, and the supervision page.",
        WorkCategory.Meeting =>
            "A staff meeting: made from the meeting in Meetings for the people chosen there, and joined from the phone.",
        _ => "",
    };
}
