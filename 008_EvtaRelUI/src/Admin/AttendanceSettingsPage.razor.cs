/*
 * Two draft editors hold unsaved admin settings as overrides on top of the last saved DTO. Each
 * getter returns the override if there is one, else the saved value. Setting a field back to its
 * saved value drops the override, so Changes counts only real differences. SaveAsync sends only
 * the overrides, throws if the response carries a problem, replaces Saved with the returned
 * settings and then clears the drafts through Discard. The travel draft also keeps text that
 * failed to parse, checks values against ranges, and carries a start date that is never before the
 * saved earliest date.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using Raldalio.Core;
using Raldalio.Client;

namespace EvtaRel.UI.Admin;

public sealed class SupervisionSettingsDraft(ApptSupervisionSettingsDto saved)
{
    public static readonly RosterSettings Seeds = RosterSettings.Defaults;

    public ApptSupervisionSettingsDto Saved { get; private set; } = saved;

    private int? _close, _step, _max;
    private SupervisionNotesUntil? _notes;
    private SupervisionNoTap? _noTap;

    /// <summary>
    /// Counts the non-null overrides; because the setters store null for a value equal to Saved, a
    /// field that is edited and then set back counts as zero.
    /// </summary>
    public int Changes =>
        new object?[] { _close, _step, _max, _notes, _noTap }.Count(x => x is not null);

    public int CloseMinutes => _close ?? Saved.CloseMinutes;
    public int KeepGoingMinutes => _step ?? Saved.KeepGoingMinutes;
    public int KeepGoingMaxMinutes => _max ?? Saved.KeepGoingMaxMinutes;
    public SupervisionNotesUntil NotesUntil => _notes ?? Saved.NotesUntil;
    public SupervisionNoTap NoTap => _noTap ?? Saved.NoTap;

    public bool CloseChanged => _close is not null;
    public bool StepChanged => _step is not null;
    public bool MaxChanged => _max is not null;
    public bool NotesChanged => _notes is not null;
    public bool NoTapChanged => _noTap is not null;

    /// <summary>
    /// Storing null when the value matches Saved makes the field read as unchanged and leaves it
    /// null in the save request.
    /// </summary>
    public void SetClose(int v) => _close = v == Saved.CloseMinutes ? null : v;
    public void SetStep(int v) => _step = v == Saved.KeepGoingMinutes ? null : v;
    public void SetMax(int v) => _max = v == Saved.KeepGoingMaxMinutes ? null : v;
    public void SetNotes(SupervisionNotesUntil v) => _notes = v == Saved.NotesUntil ? null : v;
    public void SetNoTap(SupervisionNoTap v) => _noTap = v == Saved.NoTap ? null : v;

    public void Discard()
    {
        _close = _step = _max = null;
        _notes = null;
        _noTap = null;
    }

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        var r = await api.UpdateSupervisionSettingsAsync(new ApptSupervisionSettingsRequest
        {
            CloseMinutes = _close, KeepGoingMinutes = _step, KeepGoingMaxMinutes = _max,
            NotesUntil = _notes, NoTap = _noTap,
        });
        if (r.Problem is { } problem) throw new InvalidOperationException(problem);
        // If the response has no settings, Saved stays as it was, but Discard still clears the
        // drafts, so the page falls back to the older saved values.
        if (r.Settings is { } settings) Saved = settings;
        Discard();
    }
}

public sealed class TravelSettingsDraft(ApptTravelSettingsDto saved)
{
    public enum RowKind { Number, YesNo, PayCode }

    /// <summary>
    /// One displayed row: the key used by the draft dictionaries, its label, how it is edited and a
    /// unit suffix.
    /// </summary>
    public sealed record Spec(string Key, string Name, RowKind Kind, string Unit = "");

    public static readonly IReadOnlyList<Spec> Rows = new[]
    {
        new Spec("PayTravelTime", "Pay travel time", RowKind.YesNo),
        new Spec("TravelPayCodeId", "Travel pay code", RowKind.PayCode),
        new Spec("TravelCapMinutes", "Travel paid up to", RowKind.Number, "min a shift"),
        new Spec("TravelRoundUpMinutes", "Drives rounded up to", RowKind.Number, "min"),
    };

    public static readonly RosterSettings Seeds = RosterSettings.Defaults;

    public const string Title = "Travel time";

    public const string Sub =
        "Whether staff are paid for the time they drive between shifts, the pay code it is paid under, " +
        "and how much of a drive counts. Each change starts on the date you choose; shifts before it keep the settings they had.";

    private DateTime? _from;
    /// <summary>
    /// _draft holds parsed overrides per key and _unreadable holds typed text that did not parse;
    /// Type and Set keep a key in at most one of the two.
    /// </summary>
    private readonly Dictionary<string, int> _draft = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _unreadable = new(StringComparer.Ordinal);

    public ApptTravelSettingsDto Saved { get; private set; } = saved;

    /// <summary>
    /// The filter skips any unreadable key that also has a parsed draft, so no key is counted
    /// twice.
    /// </summary>
    public int Changes => _draft.Count + _unreadable.Keys.Count(k => !_draft.ContainsKey(k));

    /// <summary>
    /// A yes/no row reads as 1 or 0 through ValueOf, so every row can be handled as an int.
    /// </summary>
    public int Value(string key) => _draft.TryGetValue(key, out var v) ? v : ValueOf(Saved, key);

    public bool Changed(string key) => _draft.ContainsKey(key) || _unreadable.ContainsKey(key);

    /// <summary>
    /// Compares with the RosterSettings defaults, not with Saved; keys not in
    /// TravelPayRules.SettingRanges compare with 0.
    /// </summary>
    public bool OffSeed(string key) => Value(key) != SeedOf(key);

    public string Text(string key) =>
        _unreadable.TryGetValue(key, out var typed) ? typed : Value(key).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Ranges sent with the saved settings win; otherwise the TravelPayRules ranges apply, and an
    /// unknown key accepts 0 up to int.MaxValue.
    /// </summary>
    public (int Min, int Max) Range(string key)
    {
        var range = Saved.Ranges.FirstOrDefault(x => x.Key == key);
        if (range is not null) return (range.Min, range.Max);
        return TravelPayRules.SettingRanges.TryGetValue(key, out var known) ? known : (0, int.MaxValue);
    }

    /// <summary>
    /// The pay code row is checked even when it is unchanged, because its problem depends on
    /// whether travel pay is on. Other rows report a problem only for unparsed text or for a
    /// drafted value outside Range; for example, 200 against a range of 0 to 120 gives "Choose 0 to
    /// 120."
    /// </summary>
    public string? Problem(string key)
    {
        if (_unreadable.ContainsKey(key))
            return $"Type a whole number from {Range(key).Min} to {Range(key).Max}.";
        if (key == "TravelPayCodeId")
            return TravelPayRules.OnWithoutCode(Value("PayTravelTime") != 0, Value(key));
        if (!_draft.TryGetValue(key, out var v)) return null;
        var (min, max) = Range(key);
        return v >= min && v <= max ? null : $"Choose {min} to {max}.";
    }

    /// <summary>
    /// Nothing is reported while there are no changes, so a problem in the saved settings does not
    /// block an untouched form. Otherwise rows are checked in Rows order, and the first message is
    /// prefixed with its row name.
    /// </summary>
    public string? FirstProblem => Changes == 0
        ? null
        : Rows.Select(r => Problem(r.Key) is { } p ? r.Name + ": " + p : null).FirstOrDefault(p => p is not null);

    public void Set(string key, int value)
    {
        _unreadable.Remove(key);
        if (value == ValueOf(Saved, key))
        {
            _draft.Remove(key);
            return;
        }
        _draft[key] = value;
    }

    /// <summary>
    /// Input is trimmed and parsed as an invariant-culture integer. Text that does not parse
    /// replaces any parsed draft and is kept as typed, so Text shows it back and Problem flags it.
    /// </summary>
    public void Type(string key, string? typed)
    {
        var text = (typed ?? "").Trim();
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            Set(key, value);
            return;
        }
        _draft.Remove(key);
        _unreadable[key] = text;
    }

    public IReadOnlyList<ApptTravelPayCodeDto> PayCodes
    {
        get
        {
            var savedId = Saved.TravelPayCodeId;
            // When the saved code id is positive but not in the list, a placeholder named after
            // the id is put first, so the current choice can still be shown.
            if (savedId <= 0 || Saved.PayCodes.Any(c => c.Id == savedId)) return Saved.PayCodes;
            return
            [
                new ApptTravelPayCodeDto { Id = savedId, Name = "Code " + savedId.ToString(CultureInfo.InvariantCulture) },
                .. Saved.PayCodes,
            ];
        }
    }

    public string CodeName(int id) => id > 0
        ? PayCodes.FirstOrDefault(c => c.Id == id)?.Name ?? "code " + id.ToString(CultureInfo.InvariantCulture)
        : "none chosen";

    public DateTime Earliest => Saved.EarliestFrom.Date;

    public DateTime From => _from ?? Earliest;
    public bool FromChosen => _from is not null;

    /// <summary>
    /// The time of day is dropped, and choosing the earliest day or null stores null, so From falls
    /// back to Earliest and FromChosen is false.
    /// </summary>
    public void SetFrom(DateTime? day) => _from = day is { } d && d.Date != Earliest ? d.Date : null;

    public string FromCaption =>
        "The changes apply to shifts from this day on; shifts before it keep the settings they had. The earliest is " +
        Day(Earliest) +
        (Earliest > Saved.On.Date ? ", because payroll has closed the days before it." : " (today).");

    public void Discard()
    {
        _draft.Clear();
        _unreadable.Clear();
        _from = null;
    }

    /// <summary>
    /// Only drafted keys are sent, with PayTravelTime's 1 or 0 turned back into a bool; From is
    /// always sent.
    /// </summary>
    public ApptTravelSettingsRequest Request()
    {
        int? Get(string key) => _draft.TryGetValue(key, out var v) ? v : null;

        return new ApptTravelSettingsRequest
        {
            From = From,
            PayTravelTime = Get("PayTravelTime") is { } pay ? pay != 0 : null,
            TravelPayCodeId = Get("TravelPayCodeId"),
            TravelCapMinutes = Get("TravelCapMinutes"),
            TravelRoundUpMinutes = Get("TravelRoundUpMinutes"),
        };
    }

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // Validation runs before any call, so a known problem stops the save before it reaches the
        // API.
        if (FirstProblem is { } first) throw new InvalidOperationException(first);
        var r = await api.UpdateTravelSettingsAsync(Request());
        if (r.Problem is { } problem) throw new InvalidOperationException(problem);
        // The returned settings are used only when their On date matches the current one;
        // otherwise the settings are fetched again.
        Saved = r.Settings is { } settings && settings.On.Date == Saved.On.Date
            ? settings
            : await api.GetTravelSettingsAsync(null);
        Discard();
    }

    /// <summary>
    /// Unknown keys read as 0, the same fallback that SeedOf uses.
    /// </summary>
    public static int ValueOf(ApptTravelSettingsDto s, string key) => key switch
    {
        "PayTravelTime" => s.PayTravelTime ? 1 : 0,
        "TravelPayCodeId" => s.TravelPayCodeId,
        "TravelCapMinutes" => s.TravelCapMinutes,
        "TravelRoundUpMinutes" => s.TravelRoundUpMinutes,
        _ => 0,
    };

    public static int SeedOf(string key) =>
        TravelPayRules.SettingRanges.ContainsKey(key) ? TravelPayRules.ValueOf(Seeds, key) : 0;

    public string Words(string key, int value) => key switch
    {
        "PayTravelTime" => value == 0 ? "No" : "Yes",
        "TravelPayCodeId" => CodeName(value),
        _ => AttendanceSettingsDraft.Minutes(value),
    };

    public string NameOf(string key) =>
        Rows.FirstOrDefault(r => r.Key == key)?.Name
        ?? Saved.Ranges.FirstOrDefault(r => r.Key == key)?.Label
        ?? key;

    public string Caption(string key, int v) => key switch
    {
        "PayTravelTime" => v == 0
            ? "No: travel time is not paid, as in the old app. Mileage is paid either way."
            : "Yes: the drive to each shift from the one before it is paid as travel time, up to the limit below, " +
              "where travel is on for the shift, its client or its kind of work. Payroll gets one travel row a staff member a day, " +
              "in quarter hours rounded up. No travel is paid to a shift that starts while a cancelled shift is still paying the staff member.",
        "TravelPayCodeId" => v > 0
            ? "Travel rows go to PaySauce under " + CodeName(v) + ", at the rate PaySauce holds for it."
            : "Travel rows need a pay code. Choose the one set up for travel time in PaySauce; the rate is the one PaySauce holds for it.",
        "TravelCapMinutes" =>
            "Up to " + AttendanceSettingsDraft.Minutes(v) + " of a drive is paid as travel. A longer drive is exception travel: " +
            "a team leader approves it, and it comes out of the shift's own time. A gap between shifts shorter than the drive is refused, up to " +
            AttendanceSettingsDraft.Minutes(v) + ".",
        "TravelRoundUpMinutes" =>
            $"A drive is rounded up to the next {AttendanceSettingsDraft.Minutes(v)}: a 6 minute drive counts as {AttendanceSettingsDraft.Minutes(RoundedUp(6, v))}.",
        _ => "",
    };

    /// <summary>
    /// Integer ceiling to a multiple of step: 6 with a step of 5 gives (6 + 4) / 5 * 5 = 10; a step
    /// of 0 or less leaves minutes unchanged.
    /// </summary>
    private static int RoundedUp(int minutes, int step) =>
        step > 0 ? (minutes + step - 1) / step * step : minutes;

    /// <summary>
    /// When the change carries a Before value, the line reads as the old value to the new one;
    /// otherwise it shows only the new value.
    /// </summary>
    public string UpcomingLine(ApptSettingChangeDto c) =>
        $"From {Day(c.From)} · {NameOf(c.Key)}: " +
        (c.Before is { } before
            ? Words(c.Key, before) + " to " + Words(c.Key, c.Value)
            : Words(c.Key, c.Value));

    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);
}
