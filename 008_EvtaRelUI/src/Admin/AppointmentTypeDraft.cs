using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One appointment type being set up: what it is called, what it means for pay and the roster, and the
/// day it changes on.
///
/// <para><b>Editing stages, it never changes a saved type.</b> The page passes what the organisation has
/// on file; this holds a copy and every change goes to the copy. <see cref="Changes"/> and
/// <see cref="Discard"/> are right there because staff mistype and change their minds.</para>
///
/// <para><b>What crosses is only what changed</b> (<see cref="ApptTypeSaveRequest"/>), with the day it
/// applies from. The day is asked only when a <em>pay fact</em> changed (<see cref="Dated"/>): the name,
/// colour and how it is booked change straight away.</para>
///
/// <para><b>Behaviour follows what the type <em>is</em>.</b> A supervision or a meeting has its people
/// fixed, so what would be picked for it is not offered (<see cref="BookingFixed"/>).</para>
/// </summary>
public sealed class AppointmentTypeDraft
{
    /// <summary>One thing a type can say, which is what is dated, counted and warned about.</summary>
    public enum Field
    {
        Name, Colour, Category, Clients, Tags,
        CountsTowardSite, CanRepeat, ChangedFreely, TravelInside, NoCheckOutNote, DoneAtHome, ShownToClient,
        OnTheDayCorrections, OnLeave,
        Paid, PayFrom, PayCode, Billable, CheckIn, MeasuresPlace, NoTimePenalty, MedicationTick, Km, Travel
    }

    /// <summary>The fields whose change is dated: everything that decides what is paid, claimed or checked.</summary>
    public static readonly IReadOnlyList<Field> Dated =
    [
        Field.Paid, Field.PayFrom, Field.PayCode, Field.Billable, Field.CheckIn, Field.MeasuresPlace,
        Field.NoTimePenalty, Field.MedicationTick, Field.Km, Field.Travel
    ];

    private readonly ApptTypeSetupDto _now;
    private DateTime? _from;

    /// <summary>Sets up a type the organisation already has.</summary>
    public AppointmentTypeDraft(ApptTypeSettingsDto settings, ApptTypeSetupDto saved)
    {
        Settings = settings;
        Saved = saved;
        // The draft works on a copy, so edits never touch the Saved object the page passed in.
        _now = Copy(saved);
    }

    private AppointmentTypeDraft(ApptTypeSettingsDto settings)
    {
        Settings = settings;
        IsNew = true;
        Saved = new ApptTypeSetupDto
        {
            Name = "",
            Colour = FreeColour(settings),
            IsActive = true
        };
        _now = Copy(Saved);
    }

    /// <summary>
    /// Sets up a type that does not exist: it is made the moment it is saved, and
    /// <see cref="SaveAsync"/> adds it and sets it up in the one request
    /// (<see cref="AddRequest"/>).
    ///
    /// <para>A new type is worth nothing until it <em>works like</em> something: say what a shift of it
    /// <em>is</em> and the type is filled in (<see cref="SetCategory"/>).
    /// <see cref="HasBehaviour"/> is what says that has happened.</para>
    /// </summary>
    public static AppointmentTypeDraft New(ApptTypeSettingsDto settings) => new(settings);

    /// <summary>The organisation's settings, as now.</summary>
    public ApptTypeSettingsDto Settings { get; private set; }

    /// <summary>The type as it stands in the organisation. Empty for one being made: there is nothing
    /// saved to edit, and <see cref="SaveAsync"/> adds it and sets it up at once (<see cref="AddRequest"/>).</summary>
    public ApptTypeSetupDto Saved { get; private set; }

    /// <summary>True for a type that is about to be made. It has nothing to keep, so
    /// <see cref="Discard"/> puts it back to a blank type, and the save is an add.</summary>
    public bool IsNew { get; private set; }

    /// <summary>True once what the type works like has been chosen (or was given when it was made).
    /// Unchosen, it is worth nothing — there is nothing to say of it yet.</summary>
    public bool HasBehaviour => !IsNew || _now.Category != (WorkCategory)0;

    // — What is decided on the spot, and always applies at once —

    public string Name => _now.Name;
    public string Colour => _now.Colour;
    public WorkCategory Category => _now.Category;
    public WorkClientRule Clients => _now.ClientRule;

    /// <summary>The organisation's residential tag, or none when residential work is off.</summary>
    public ApptTypeTagDto? ResidentialTag => Settings.Tags.FirstOrDefault(t => t.Residential);

    /// <summary>True when the type carries the residential tag: a shift of it is booked for a
    /// residential house.</summary>
    public bool AtHouse => ResidentialTag is { } r && _now.TagIds.Contains(r.Id);

    /// <summary>The tags the type carries, as the organisation has them.</summary>
    public IReadOnlyList<ApptTypeTagDto> Tags =>
        Settings.Tags.Where(t => _now.TagIds.Contains(t.Id)).ToList();

    /// <summary>The tags that can be added or removed here: the organisation's active tags, plus the
    /// saved type's own even when they have been retired, so a retired tag can be taken off. Residential
    /// is not offered where the booking is fixed (<see cref="BookingFixed"/>).</summary>
    public IReadOnlyList<ApptTypeTagDto> OfferedTags =>
        Settings.Tags.Where(t => (t.IsActive || Saved.TagIds.Contains(t.Id)) && !(t.Residential && BookingFixed)).ToList();

    /// <summary>True when the type carries a tag.</summary>
    public bool HasTag(int id) => _now.TagIds.Contains(id);

    // — What is decided on the spot, and always applies at once —

    public bool CountsTowardSite => _now.CountsTowardSite;
    public bool CanRepeat => _now.CanRepeat;
    public bool ChangedFreely => _now.ChangedFreely;
    public bool TravelInside => _now.TravelInside;
    public bool NoCheckOutNote => _now.NoCheckOutNote;
    public bool DoneAtHome => _now.DoneAtHome;
    public bool ShownToClient => _now.ShownToClient;

    /// <summary>True when a shift of it can be marked as did not go ahead, or its times corrected, once
    /// it starts (<see cref="OnTheDayName"/>). A supervision or a meeting does not change it.</summary>
    public bool OnTheDayCorrections => _now.OnTheDayCorrections;

    /// <summary>True for a supervision or a meeting, whose people are fixed rather than picked: its
    /// clients, where it counts and how it is changed are not offered here.</summary>
    public bool BookingFixed => _now.Category is WorkCategory.Supervision or WorkCategory.Meeting;

    /// <summary>True when whether a shift of it counts toward the site's hours is asked: not for a
    /// supervision or a meeting, and not for residential work, which already counts where it is held.</summary>
    public bool AsksSiteHours => !BookingFixed && !AtHouse;

    /// <summary>What happens to a shift of it when the staff member is on leave or sick.</summary>
    public WorkOnLeave OnLeave => _now.OnLeave;

    // — Pay, claims and the phone —

    public bool Paid => _now.Paid;
    public WorkPayCodeFrom PayFrom => _now.PayFrom;

    /// <summary>The PaySauce code the shift is paid under when <see cref="PayFrom"/> is its own. Zero
    /// is none chosen, and a paid shift cannot be sent to payroll until one is.</summary>
    public int PayCode => _now.PayCode;
    public bool Billable => _now.Billable;
    public WorkCheckIn CheckIn => _now.CheckIn;

    /// <summary>True when a check-in or a check-out away from the place sends the shift to review.</summary>
    public bool MeasuresPlace => _now.MeasuresPlace;

    /// <summary>True when a shift of it asks about neither being late arriving nor finishing early, and is
    /// paid as rostered either way.</summary>
    public bool NoTimePenalty => _now.NoTimePenalty;

    /// <summary>True when check-out asks whether the client took their supervised medication, a
    /// yes-or-no rather than a comment. When the answer is no, the staff member still writes a note and
    /// the shift goes to review.</summary>
    public bool MedicationTick => _now.MedicationTick;

    /// <summary>The mileage a shift of it claims.</summary>
    public WorkKmPolicy Km => _now.Km;

    /// <summary>True when the drive to a shift of it is paid as travel time.</summary>
    public bool Travel => _now.Travel;

    // — What the form asks, from what is chosen —

    /// <summary>True when claims read the saved type as one of the old system's types, so whether it is
    /// claimed can be set.</summary>
    public bool CanClaim => Saved.ClaimsReadAs is not null;

    /// <summary>True when a pay code is asked for: the type is paid.</summary>
    public bool AsksCode => _now.Paid;

    /// <summary>True when whether the place is checked is asked: the staff member checks in by phone.</summary>
    public bool AsksPlace => _now.CheckIn == WorkCheckIn.Phone;

    /// <summary>What the name editor writes, as typed, so the screen can say why a save will not
    /// go — <see cref="NameProblem"/>.</summary>
    public void SetName(string typed) => _now.Name = typed ?? "";

    public void SetColour(string key)
    {
        // A key that is not in the palette is ignored, and the colour stays as it was.
        if (KindPalette.IsKey(key))
        {
            _now.Colour = key;
        }
    }

    /// <summary>
    /// What the type works like. Only a new type takes it, and only an addable one
    /// (<see cref="WorkKindSettings.Addable"/>): every setting is filled in from the starter the roster's
    /// own new kind is made with (<see cref="WorkKindSettings.Starter"/>), so a type and a row added from
    /// the roster say the same thing about a kind. A type that exists keeps what it is.
    /// </summary>
    public void SetCategory(WorkCategory category)
    {
        // Choosing the same category again is ignored, so it does not wipe what was set after the
        // first choice.
        if (!IsNew || !WorkKindSettings.Addable.Contains(category) || _now.Category == category)
        {
            // A type that exists does not change what it is, and only an addable kind can be chosen.
            return;
        }

        var s = WorkKindSettings.Starter(category);
        _now.Category = category;
        _now.ClientRule = s.ClientRule;
        // The residential tag is added only when the organisation has one. Any tags picked before
        // are replaced either way.
        _now.TagIds = s.AtHouse && ResidentialTag is { } r ? [r.Id] : [];
        _now.CountsTowardSite = s.CountsTowardSite;
        _now.CanRepeat = s.CanRepeat;
        _now.ChangedFreely = s.ChangedFreely;
        _now.TravelInside = s.TravelInside;
        _now.NoCheckOutNote = s.NoCheckOutNote;
        _now.DoneAtHome = s.DoneAtHome;
        _now.ShownToClient = s.ShownToClient;
        _now.OnTheDayCorrections = s.OnTheDayCorrections;
        _now.OnLeave = s.OnLeave;
        _now.Paid = s.Paid;
        _now.PayFrom = s.PayCodeFrom;
        // Billable, MeasuresPlace, NoTimePenalty and MedicationTick are set to fixed values here,
        // not taken from the starter.
        _now.Billable = false;
        _now.CheckIn = s.CheckIn;
        _now.MeasuresPlace = true;
        _now.NoTimePenalty = false;
        _now.MedicationTick = false;
        _now.Km = s.KmPolicy;
        _now.Travel = s.TravelApplies;
    }

    public void SetClients(WorkClientRule rule)
    {
        // A supervision or a meeting has one answer here and no pick.
        if (!BookingFixed)
        {
            _now.ClientRule = rule;
        }
    }

    /// <summary>Adds or removes a tag: a type can carry several, so independent toggles rather than a
    /// choice. A tag that is not offered is ignored.</summary>
    public void ToggleTag(int id)
    {
        if (!OfferedTags.Any(t => t.Id == id))
        {
            return;
        }
        // Adding a tag rebuilds the list by walking Settings.Tags, so ids keep the organisation's
        // order and any id the settings no longer hold drops out. Removing a tag keeps the rest as
        // they were.
        _now.TagIds = _now.TagIds.Contains(id)
            ? _now.TagIds.Where(t => t != id).ToList()
            : Settings.Tags.Where(t => t.Id == id || _now.TagIds.Contains(t.Id)).Select(t => t.Id).ToList();
    }

    /// <summary>Puts the residential tag on or takes it off; a no-op when residential work is off.</summary>
    public void SetAtHouse(bool on)
    {
        if (ResidentialTag is { } r && AtHouse != on)
        {
            ToggleTag(r.Id);
        }
    }

    public void SetCountsTowardSite(bool on)
    {
        // A supervision or a meeting is never at a house.
        if (!BookingFixed)
        {
            _now.CountsTowardSite = on;
        }
    }

    public void SetCanRepeat(bool on) => _now.CanRepeat = on;

    public void SetChangedFreely(bool on)
    {
        // A supervision is changed as the supervision flow allows.
        if (!BookingFixed)
        {
            _now.ChangedFreely = on;
        }
    }

    public void SetTravelInside(bool on) => _now.TravelInside = on;
    public void SetNoCheckOutNote(bool on) => _now.NoCheckOutNote = on;
    public void SetDoneAtHome(bool on) => _now.DoneAtHome = on;
    public void SetShownToClient(bool on) => _now.ShownToClient = on;

    public void SetOnTheDayCorrections(bool on)
    {
        // A supervision is put right as the supervision flow allows.
        if (!BookingFixed)
        {
            _now.OnTheDayCorrections = on;
        }
    }
    public void SetOnLeave(WorkOnLeave leave) => _now.OnLeave = leave;

    public void SetPaid(bool on) => _now.Paid = on;
    public void SetPayFrom(WorkPayCodeFrom from) => _now.PayFrom = from;
    /// <summary>
    /// Negative ids are clamped to 0, which means no code chosen.
    /// </summary>
    public void SetPayCode(int id) => _now.PayCode = Math.Max(0, id);
    public void SetBillable(bool on)
    {
        if (CanClaim)
        {
            _now.Billable = on;
        }
    }

    public void SetCheckIn(WorkCheckIn checkIn) => _now.CheckIn = checkIn;
    public void SetMeasuresPlace(bool on) => _now.MeasuresPlace = on;
    public void SetNoTimePenalty(bool on) => _now.NoTimePenalty = on;
    public void SetMedicationTick(bool on) => _now.MedicationTick = on;
    public void SetKm(WorkKmPolicy km) => _now.Km = km;
    public void SetTravel(bool on) => _now.Travel = on;

    /// <summary>True when this field was changed. A new type still has nothing to keep, so anything
    /// about it — what it is called included — is what is made, not an edit.</summary>
    public bool Changed(Field f) => IsNew
        ? HasBehaviour
        : !Equals(ValueOf(_now, f), ValueOf(Saved, f));

    /// <summary>Every field that was changed, in the order the screen sets them out.</summary>
    public IReadOnlyList<Field> ChangedFields => IsNew
        ? []
        : [.. Enum.GetValues<Field>().Where(Changed)];

    /// <summary>How many things are about to change: what the chip on the button counts.</summary>
    public int Changes => IsNew ? (HasBehaviour ? 1 : 0) : ChangedFields.Count;

    /// <summary>True when a changed field cannot take effect at once, and therefore needs a day
    /// (<see cref="Dated"/>, and <see cref="FromCaption"/> says why).</summary>
    public bool DatedChanged => !IsNew && Dated.Any(Changed);

    /// <summary>
    /// The name is trimmed so a trailing space alone is not a change. Tags are compared as a
    /// sorted, joined string so order does not count: [5,2] and [2,5] both read "2,5". Values are
    /// boxed and compared with Equals.
    /// </summary>
    private static object ValueOf(ApptTypeSetupDto t, Field f) => f switch
    {
        Field.Name => t.Name.Trim(),
        Field.Colour => t.Colour,
        Field.Category => t.Category,
        Field.Clients => t.ClientRule,
        Field.Tags => string.Join(",", t.TagIds.Order()),
        Field.CountsTowardSite => t.CountsTowardSite,
        Field.CanRepeat => t.CanRepeat,
        Field.ChangedFreely => t.ChangedFreely,
        Field.TravelInside => t.TravelInside,
        Field.NoCheckOutNote => t.NoCheckOutNote,
        Field.DoneAtHome => t.DoneAtHome,
        Field.ShownToClient => t.ShownToClient,
        Field.OnTheDayCorrections => t.OnTheDayCorrections,
        Field.OnLeave => t.OnLeave,
        Field.Paid => t.Paid,
        Field.PayFrom => t.PayFrom,
        Field.PayCode => t.PayCode,
        Field.Billable => t.Billable,
        Field.CheckIn => t.CheckIn,
        Field.MeasuresPlace => t.MeasuresPlace,
        Field.NoTimePenalty => t.NoTimePenalty,
        Field.MedicationTick => t.MedicationTick,
        Field.Km => t.Km,
        Field.Travel => t.Travel,
        _ => throw new ArgumentOutOfRangeException(nameof(f)),
    };

    /// <summary>The longest a type's name may be.</summary>
    public const int NameMax = 100;

    /// <summary>What stops saving the name: null means it may be saved.</summary>
    public string? NameProblem
    {
        get
        {
            var name = _now.Name.Trim();
            if (name.Length == 0)
            {
                return "A type needs a name.";
            }

            if (name.Length > NameMax)
            {
                return $"A type's name is at most {NameMax} characters.";
            }

            // Two types may share a name only when their tags tell them apart.
            var tags = _now.TagIds.ToHashSet();
            // The type itself is left out by Id. Names are trimmed and compared ignoring case, and
            // tag sets are compared without order. "Visit" with tag [1] clashes with "visit " with
            // tag [1], but not with "Visit" carrying tags [1,2].
            var dup = Settings.Types.Any(t => t.Id != Saved.Id
                && string.Equals(t.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)
                && tags.SetEquals(t.TagIds));
            return dup ? $"There is already a type called {name} with the same tags. Give this one another name, or a tag the other does not have." : null;
        }
    }

    /// <summary>
    /// What stops saving the pay code: a shift of a type paid while PaySauce has no code for it cannot
    /// be sent to payroll at all. One paid under a client's funding takes the funding's code.
    /// </summary>
    public string? CodeProblem =>
        WorkKindSettings.PaidWithoutCode(_now.Paid, _now.PayFrom, _now.PayCode);

    /// <summary>What stops saving: what a new type works like, then the name, then the code.</summary>
    public string? FirstProblem
    {

        get
        {
            if (IsNew && !HasBehaviour)
            {
                return "Choose what the type works like.";
            }

            // With nothing changed, no check runs, so a saved type with an old problem can still
            // be opened and left.
            if (Changes == 0)
            {
                // Nothing changed, so a save would refuse something no one touched.
                return null;
            }

            // A name this save did not touch is not checked.
            if (IsNew || Changed(Field.Name) || Changed(Field.Tags))
            {
                if (NameProblem is { } name)
                {
                    return name;
                }
            }

            // An inactive type is left alone: it may predate pay codes.
            if (Saved.IsActive && CodeProblem is { } code)
            {
                return code;
            }

            return null;
        }
    }

    // — The day a dated change takes effect —

    /// <summary>The day it cannot change before: payroll's first open day.</summary>
    public DateTime Earliest => Settings.EarliestFrom.Date;

    /// <summary>The day the dated changes take effect: the day asked for, or <see cref="Earliest"/>,
    /// the first day payroll is open.</summary>
    public DateTime From => _from ?? Earliest;

    /// <summary>Whether a day other than the earliest was chosen.</summary>
    public bool FromChosen => _from is not null;
    /// <summary>
    /// A day equal to Earliest is stored as null, so From keeps following Earliest when the
    /// settings are read again and payroll's first open day moves on. Picking 3 Mar while Earliest
    /// is 3 Mar stores null; picking 10 Mar stores 10 Mar.
    /// </summary>
    public void SetFrom(DateTime? day) => _from = day?.Date == Earliest ? null : day?.Date;

    /// <summary>
    /// The closing words depend on whether Earliest is after today: later means payroll has closed
    /// the days between.
    /// </summary>
    public string FromCaption =>
        $"What a shift is owed changes for shifts from this day on; shifts before it keep what they had." +
        $" The earliest is {Day(Earliest)}" +
        (Earliest > Settings.On.Date
            ? ", because payroll has closed the days before it."
            : " (today).") +
        $" The name, colour and how it is booked change straight away.";

    /// <summary>Puts the draft back to what the organisation has; what hasn't been saved is lost.
    /// A type being made is put back to a blank type.</summary>
    public void Discard()
    {
        // _now is copied into, never replaced, because it is readonly. A new type is reset to a
        // fresh blank whose colour is chosen again from the current settings.
        Copy(IsNew ? NewBlank(Settings) : Saved, _now);
        _from = null;
    }

    /// <summary>What crosses: what was changed and nothing else.</summary>
    public ApptTypeSaveRequest SaveRequest() => new()
    {
        From = DatedChanged ? From : null,
        Name = Changed(Field.Name) ? _now.Name.Trim() : null,
        Colour = Changed(Field.Colour) ? _now.Colour : null,
        ClientRule = Changed(Field.Clients) ? _now.ClientRule : null,
        TagIds = Changed(Field.Tags) ? [.. _now.TagIds] : null,
        CountsTowardSite = Changed(Field.CountsTowardSite) ? _now.CountsTowardSite : null,
        CanRepeat = Changed(Field.CanRepeat) ? _now.CanRepeat : null,
        ChangedFreely = Changed(Field.ChangedFreely) ? _now.ChangedFreely : null,
        TravelInside = Changed(Field.TravelInside) ? _now.TravelInside : null,
        NoCheckOutNote = Changed(Field.NoCheckOutNote) ? _now.NoCheckOutNote : null,
        DoneAtHome = Changed(Field.DoneAtHome) ? _now.DoneAtHome : null,
        ShownToClient = Changed(Field.ShownToClient) ? _now.ShownToClient : null,
        OnTheDayCorrections = Changed(Field.OnTheDayCorrections) ? _now.OnTheDayCorrections : null,
        OnLeave = Changed(Field.OnLeave) ? _now.OnLeave : null,
        Paid = Changed(Field.Paid) ? _now.Paid : null,
        PayFrom = Changed(Field.PayFrom) ? _now.PayFrom : null,
        PayCode = Changed(Field.PayCode) ? _now.PayCode : null,
        Billable = Changed(Field.Billable) ? _now.Billable : null,
        CheckIn = Changed(Field.CheckIn) ? _now.CheckIn : null,
        MeasuresPlace = Changed(Field.MeasuresPlace) ? _now.MeasuresPlace : null,
        NoTimePenalty = Changed(Field.NoTimePenalty) ? _now.NoTimePenalty : null,
        MedicationTick = Changed(Field.MedicationTick) ? _now.MedicationTick : null,
        Km = Changed(Field.Km) ? _now.Km : null,
        Travel = Changed(Field.Travel) ? _now.Travel : null,
    };

    /// <summary>A new type's whole setup: what it is called, what it works like, and every setting
    /// that <see cref="SetCategory"/> filled in.</summary>
    public ApptTypeAddRequest AddRequest() => new()
    {
        Category = _now.Category,
        Name = _now.Name.Trim(),
        Colour = _now.Colour,
        ClientRule = _now.ClientRule,
        TagIds = [.. _now.TagIds],
        CountsTowardSite = _now.CountsTowardSite,
        CanRepeat = _now.CanRepeat,
        ChangedFreely = _now.ChangedFreely,
        TravelInside = _now.TravelInside,
        NoCheckOutNote = _now.NoCheckOutNote,
        DoneAtHome = _now.DoneAtHome,
        ShownToClient = _now.ShownToClient,
        OnTheDayCorrections = _now.OnTheDayCorrections,
        OnLeave = _now.OnLeave,
        Paid = _now.Paid,
        PayFrom = _now.PayFrom,
        PayCode = _now.PayCode,
        CheckIn = _now.CheckIn,
        MeasuresPlace = _now.MeasuresPlace,
        NoTimePenalty = _now.NoTimePenalty,
        MedicationTick = _now.MedicationTick,
        Km = _now.Km,
        Travel = _now.Travel,
    };

    /// <summary>Saves what has been changed. A type being made is added rather than updated, with its
    /// whole setup behind it (<see cref="AddRequest"/>), so the type exists all at once or not at
    /// all, and the settings are read after so the chip is clear again.</summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // The same checks the screen shows: a type no one has chosen anything for is not saved.
        if (FirstProblem is { } problem)
        {
            throw new InvalidOperationException(problem);
        }

        // This is reached only after FirstProblem, so a new type with nothing chosen has already
        // thrown.
        if (Changes == 0)
        {
            return;
        }

        // A new type is added whole and an existing one is sent only its changed fields.
        var result = IsNew ? await api.AddAppointmentTypeAsync(AddRequest()) :
               await api.UpdateAppointmentTypeAsync(Saved.Id, SaveRequest());

        // The server's refusal is what the screen says.
        if (result.Problem is { } rejected)
        {
            throw new InvalidOperationException(rejected);
        }

        // The reply may carry the new settings; when it does not, they are fetched so Saved and
        // the chip match the server.
        var settings = result.Settings ?? await api.GetAppointmentTypesAsync();
        // A new type learns its id from the reply; an edit keeps its own.
        var id = result.TypeId ?? Saved.Id;

        Settings = settings;
        // When the type is not found in the fresh settings, the old Saved stays, so the draft
        // never holds null.
        Saved = settings.Types.FirstOrDefault(t => t.Id == id) ?? Saved;

        // No longer new: the next change is an edit.
        IsNew = false;

        // Nothing changed is left to save.
        Copy(Saved, _now);
        _from = null;
    }

    /// <summary>
    /// A blank name previews as "New type" instead of empty text.
    /// </summary>
    public Raldalio.Client.Appointments.TypePreview.Facts Facts => new(Saved.Id, _now.Name.Trim().Length == 0 ? "New type" : _now.Name.Trim(), _now.Colour,
        // A type that works like nothing yet is previewed as a sleep-over.
        _now.Category is (WorkCategory)0 ? WorkCategory.Sleepover : _now.Category,
        _now.Paid,
        CanClaim && _now.Billable,
        _now.CheckIn,
        _now.Km,
        _now.ClientRule)
        // A shift already held at a house is not done at home.
        { DoneAtHome = _now.DoneAtHome && !AtHouse };

    /// <summary>The codes offered: the lookups, plus the one a saved type already names when it is no
    /// longer among them, so its code stays on the screen.</summary>
    public IReadOnlyList<ApptTravelPayCodeDto> PayCodes
    {
        get
        {
            var saved = Saved.PayCode;
            // When a saved code is gone from the lookup, it is put first under a made-up name. For
            // example, saved 42 with no lookup entry shows "Code 42" ahead of the rest.
            return saved <= 0 || Settings.PayCodes.Any(c => c.Id == saved)
                ? Settings.PayCodes
                : [new() { Id = saved, Name = "Code " + saved.ToString(CultureInfo.InvariantCulture) }, .. Settings.PayCodes];
        }
    }

    /// <summary>Every field's name, for the summary before the save.</summary>
    public static string FieldName(Field f) => f switch
    {
        Field.Name => "Name",
        Field.Colour => "Colour",
        Field.Category => "Works like",
        Field.Clients => "Clients",
        Field.Tags => "Tags",
        Field.CountsTowardSite => "Counts toward the site's hours",
        Field.CanRepeat => "Can repeat",
        Field.ChangedFreely => "Changed freely until pay closes",
        Field.TravelInside => "Travel is inside the shift",
        Field.NoCheckOutNote => "Asks for no note or journal entry at check-out",
        Field.DoneAtHome => "Done at home",
        Field.ShownToClient => "Shown to the client",
        Field.OnTheDayCorrections => OnTheDayName,
        Field.OnLeave => "When the staff member is on leave",
        Field.Paid => "Paid",
        Field.PayFrom => "Pay code from",
        Field.PayCode => "Pay code",
        Field.Billable => "Claimed",
        Field.CheckIn => "Check-in",
        Field.MeasuresPlace => "Checks the place",
        Field.NoTimePenalty => "Late or early, no penalty",
        Field.MedicationTick => "Asks the medication tick",
        Field.Km => "Mileage",
        Field.Travel => "Travel time",
        _ => f.ToString(),
    };

    /// <summary>The name given to the correcting flag.</summary>
    public const string OnTheDayName = "Can be marked as did not go ahead, or its times corrected, after it starts";

    public static string ClientsWord(WorkClientRule r) => r switch
    {
        WorkClientRule.Required => "Needs a client",
        WorkClientRule.Optional => "Client optional",
        _ => "No client",
    };
    public static string LeaveWord(WorkOnLeave l) => l == WorkOnLeave.OpensForCover ? "Opens for cover" : "Comes off";
    public static string PayFromWord(WorkPayCodeFrom f) => f == WorkPayCodeFrom.Funding ? "Client's funding" : "Its own code";
    public static string CheckInWord(WorkCheckIn c) => c == WorkCheckIn.Phone ? "By phone" : "None";
    public static string KmWord(WorkKmPolicy k) => k switch
    {
        WorkKmPolicy.Routed => "Route driven",
        WorkKmPolicy.ClaimedOnly => "Only what is claimed",
        _ => "None",
    };

    public static string Yes(bool on) => on ? "Yes" : "No";

    /// <summary>A type's settings in one line, in the page's own words.</summary>
    public static string Line(ApptTypeSetupDto t, Func<int, string> codeName)
    {
        // The pay wording goes in this order: unpaid, then funding code, then own code, then paid
        // with no code.
        var parts = new List<string>
        {
            !t.Paid ? "not paid" : t.PayFrom == WorkPayCodeFrom.Funding ? "paid under the funding's code"
                  : t.PayCode > 0 ? "paid under " + codeName(t.PayCode) : "paid, no pay code",
            t.Billable ? "claimed" : "not claimed",
            t.CheckIn == WorkCheckIn.Phone ? "checks in by phone" : "no check-in",
            t.Km switch
            {
                WorkKmPolicy.Routed => "route km",
                WorkKmPolicy.ClaimedOnly => "claimed km only",
                _ => "no km",
            }
        };

        // The flags are listed only where they say something.
        if (t.Travel)
        {
            parts.Add("travel time");
        }
        if (!t.CanRepeat)
        {
            parts.Add("does not repeat");
        }
        if (t.ChangedFreely)
        {
            parts.Add("changed freely");
        }
        if (t.TravelInside)
        {
            parts.Add("travel inside the shift");
        }
        if (t.NoCheckOutNote)
        {
            parts.Add("no note at check-out");
        }
        if (t.DoneAtHome)
        {
            parts.Add("done at home");
        }
        if (!t.ShownToClient)
        {
            parts.Add("not shown to the client");
        }
        if (t.OnTheDayCorrections)
        {
            parts.Add("put right on the day");
        }
        // These two are listed only with phone check-in, because without it they have no effect.
        if (t.CheckIn == WorkCheckIn.Phone && t.NoTimePenalty)
        {
            parts.Add("late or early, no penalty");
        }
        if (t.CheckIn == WorkCheckIn.Phone && t.MedicationTick)
        {
            parts.Add("medication tick");
        }

        return string.Join(" · ", parts);
    }

    /// <summary>What the screen says under a field, for what is chosen now.</summary>
    public string Caption(Field f) => f switch
    {
        Field.Name => "Written on every card, picker, timesheet and export. History keeps the name each entry was written with.",

        Field.Colour => "The card's strip on the roster, and its fill in the Coloured look. Its name is on every card, so two types may share a colour.",

        Field.Category => HasBehaviour
            ? WorkKindSettings.BehaviourName(_now.Category) + ": " + WorkKindSettings.BehaviourWhy(_now.Category)
                + (IsNew ? " It cannot be changed once the type is made." : " Fixed: it is what the type is.")
            : "Choose one. Everything below starts from it, and you can change it before you save.",

        Field.Clients => BookingFixed
            ? "A supervision is booked for the staff member and the supervisor, with no client."
            : _now.ClientRule switch
            {
                WorkClientRule.Required => "Booked for a client, on their service line. It cannot be booked without one.",
                WorkClientRule.Optional => "Booked with a client or without one.",
                _ => "Never booked for a client: time the staff member spends on something else.",
            },

        Field.Tags => TagsCaption,

        Field.CountsTowardSite => BookingFixed
            ? "A supervision is never at a house."
            : AtHouse
                ? "A shift at a house already counts toward its site's cover and hours."
            : _now.CountsTowardSite
                ? "A shift of it with a resident and a staff member counts toward the resident's site's cover and hours, wherever it is held, whoever is on it. They do not have to be on the house's staff."
            : "A shift of it at a residential house is drawn on the house roster, and adds nothing to the site's cover or hours.",

        Field.CanRepeat => BookingFixed
            ? "A supervision repeats as the supervision flow books it."
            : _now.CanRepeat
                ? "A shift of it can be booked to repeat, every week or every few weeks."
                : "A shift of it is booked one at a time: Repeats is not offered. Repeats already running keep going.",

        Field.ChangedFreely => BookingFixed
            ? "A supervision is changed as the supervision flow allows."
            : _now.ChangedFreely
                ? "Office time with no client support. Until the pay period closes, a shift of it is edited, moved or removed at any time, before or after, with no reason asked. It is removed, never cancelled. Client hour limits still apply."
                : "A shift of it follows the usual roster rules: the change cut-off, review once it has ended, and a reason for a late change.",

        Field.TravelInside => _now.TravelInside
            ? "Travel is inside the shift: it can start straight after the one before. The drive to it counts in its own time, so the booking check asks no travel gap before it. The shift after it still needs its own gap, unless its type says the same. Travel pay and mileage do not change."
            : "The booking check asks for enough time to drive to a shift of it from the one before.",

        Field.NoCheckOutNote => _now.NoCheckOutNote
            ? "Checking out of a shift of it asks for no note or journal entry about its clients, whatever their service type asks. Routines their service type answers are still asked."
            : "Checking out of a shift of it asks for the note or journal entry each client's service type asks for.",

        Field.DoneAtHome => _now.DoneAtHome
            ? "A shift of it starts and finishes at the staff member's own home, never an office: there is no travel to it and no km. A different place can still be picked when it is booked."
            : "A shift of it starts at the first client's home, or with no client at the staff member's office.",

        Field.ShownToClient => _now.ShownToClient
            ? "A shift of it is on its clients' roster, Dashboard and phone, they are asked how it went, and they are told when it is booked, changed or cancelled."
            : "A shift of it is the staff's time alone: it is not on its clients' roster, Dashboard or phone, and they are never told of it or asked how it went. It is still paid and claimed, and is on the client's timesheet.",

        Field.OnTheDayCorrections => BookingFixed
            ? "A supervision is put right as the supervision flow allows."
            : _now.OnTheDayCorrections
                ? "From its day on, the staff member on it, or a manager, can say it did not go ahead: it stays on the roster and is not paid or claimed. On its day they can also correct its times inside the time booked. Before its day it is removed with no reason asked."
                : "Once its day has come, what happened is put right in Variance review, or by changing the decision.",

        Field.OnLeave => _now.OnLeave == WorkOnLeave.OpensForCover
            ? "When the staff member takes leave over a shift, it stays booked, open for someone else to cover."
            : "When the staff member takes leave over a shift, it comes off the roster.",

        Field.Paid => _now.Paid ? "Its shifts are paid to the staff member." : "Its shifts are not paid. They show on the roster and the timesheet, and nothing goes to payroll.",
        Field.PayFrom => _now.PayFrom == WorkPayCodeFrom.Funding
            ? "Each shift is paid under the pay code its client's funding carries, so one type can pay differently for different clients."
            : "Every shift is paid under the one code below, whoever the client is.",
        Field.PayCode => _now.PayFrom == WorkPayCodeFrom.Funding
            ? _now.PayCode <= 0
                ? "None. A shift with no funded client, such as a supervision or a staff meeting, has no code, so it cannot be sent to payroll. Choose the code it is paid under then."
                : $"A shift with no funded client, such as a supervision, goes to PaySauce under {CodeName(_now.PayCode)}. Funded shifts take their funding's code."
            : _now.PayCode <= 0
                ? "Choose the code set up for this work in PaySauce. With none, a paid shift of it cannot be sent to payroll."
                : $"Shifts go to PaySauce under {CodeName(_now.PayCode)}, at the rate PaySauce holds for it.",

        Field.Billable => CanClaim
            ? $"{(_now.Billable ? "Its shifts are claimed against the client's funding." : "Its shifts are not claimed.")} Claims and invoices still read them as the old system's type {Saved.ClaimsReadAs}, so this does not change a claim yet."
            : "Not claimed. Claims and invoices still read every shift as the old system's type it matches, and a type made here matches none yet.",

        Field.CheckIn => _now.CheckIn == WorkCheckIn.Phone
            ? "The staff member checks in and out on the phone. On time it is approved automatically; late, early or away from the place, it goes to review."
            : "Nobody checks in. A shift is approved automatically once it ends.",

        Field.MeasuresPlace => _now.MeasuresPlace
            ? "A check-in or check-out away from the shift's place sends it to review."
            : "Where the phone is does not matter. Only the times are checked.",

        Field.NoTimePenalty => _now.NoTimePenalty
            ? "A late check-in or an early check-out costs nothing: the staff member is not asked why, it does not go to review for it, and the shift is paid as rostered. For work like a medication call, where the rostered time is only the shortest shift."
            : "A check-in or check-out outside the organisation's times is asked about, goes to review, and an early check-out may be paid to the check-out.",

        Field.MedicationTick => _now.MedicationTick
            ? "Check-out asks whether the client took their supervised medication. Left unticked, the staff member writes a note before checking out: it goes to the client's notes, and the shift goes to review."
            : "Check-out does not ask about medication.",

        Field.Km => _now.Km switch
        {
            WorkKmPolicy.Routed => "Mileage is worked out from the day's drives between shifts.",
            WorkKmPolicy.ClaimedOnly => "Only the km the staff member claims on the shift are paid.",
            _ => "No mileage is paid for it.",
        },

        Field.Travel => !_now.Travel
            ? "The drive to its shifts is not paid as travel time. Mileage is paid either way."
            : Settings.PayTravelTime
                ? "The drive to its shifts is paid as travel time, as Admin › Settings › Travel time says."
                : "The drive to its shifts is paid as travel time once the organisation pays it. Travel time is off in Admin › Settings › Travel time, so this does nothing yet.",
        _ => "",
    };

    private string TagsCaption
    {
        get
        {
            var r = ResidentialTag;
            // With no residential tag, nothing is said about houses.
            var atHouse = r is null ? ""
                : BookingFixed
                    ? " A supervision is never at a house."
                    : AtHouse
                        ? $" With {r.Name} it is booked for a residential house: it is on the house's roster and carries the house mark."
                        : $" Without {r.Name} it is booked where the client or the work is.";

            var office = Tags.FirstOrDefault(t => t.Office);
            var start = office is null ? ""
                : $" With {office.Name} a shift of it starts at the staff member's own office, from their profile, where it would start at the client's home.";

            return "Shown beside its name in every picker. Two types may share a name when their tags differ." + atHouse + start;
        }
    }

    /// <summary>One change coming into effect: what it was, what it is, and from when.</summary>
    public string UpcomingLine(ApptSettingChangeDto c) =>
        Enum.TryParse<WorkKindSettings.Fact>(c.Key, out var fact)
            ? $"From {Day(c.From)} · {FactName(fact)}: "
              + (c.Before is { } before ? FactWord(fact, before) + " to " : "")
              + FactWord(fact, c.Value)
            : $"From {Day(c.From)} · {c.Key}";

    private static string FactName(WorkKindSettings.Fact f) => f switch
    {
        WorkKindSettings.Fact.Paid => FieldName(Field.Paid),
        WorkKindSettings.Fact.PayFrom => FieldName(Field.PayFrom),
        WorkKindSettings.Fact.PayCode => FieldName(Field.PayCode),
        WorkKindSettings.Fact.Billable => FieldName(Field.Billable),
        WorkKindSettings.Fact.CheckIn => FieldName(Field.CheckIn),
        WorkKindSettings.Fact.MeasuresPlace => FieldName(Field.MeasuresPlace),
        WorkKindSettings.Fact.NoTimePenalty => FieldName(Field.NoTimePenalty),
        WorkKindSettings.Fact.MedicationTick => FieldName(Field.MedicationTick),
        WorkKindSettings.Fact.Km => FieldName(Field.Km),
        _ => FieldName(Field.Travel),
    };

    private string FactWord(WorkKindSettings.Fact f, int v) => f switch
    {
        WorkKindSettings.Fact.PayFrom => PayFromWord((WorkPayCodeFrom)(byte)v),
        WorkKindSettings.Fact.PayCode => CodeName(v),
        WorkKindSettings.Fact.CheckIn => CheckInWord((WorkCheckIn)(byte)v),
        WorkKindSettings.Fact.Km => KmWord((WorkKmPolicy)(byte)v),
        _ => Yes(v != 0),
    };

    /// <summary>The name of a code from the lookup, for the line and the summary: a code cannot
    /// be understood by its number alone.</summary>
    public string CodeName(int id) => id > 0
        ? PayCodes.FirstOrDefault(c => c.Id == id)?.Name ?? "code " + id.ToString(CultureInfo.InvariantCulture)
        : "none chosen";

    /// <summary>
    /// Dates are written in the NZ culture, for example "3 Mar 2025".
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>What a new type starts as, before anything is chosen.</summary>
    private static ApptTypeSetupDto NewBlank(ApptTypeSettingsDto settings) =>
        new()
        {
            Name = "",
            Colour = FreeColour(settings),
            IsActive = true
        };

    /// <summary>The first palette colour not in use, so a new type does not arrive repeating one
    /// already in the list.</summary>
    private static string FreeColour(ApptTypeSettingsDto settings) =>
        KindPalette.Keys.FirstOrDefault(k => settings.Types.All(t => t.Colour != k)) ?? KindPalette.Keys[0];

    private static ApptTypeSetupDto Copy(ApptTypeSetupDto t) => Copy(t, new ApptTypeSetupDto());

    private static ApptTypeSetupDto Copy(ApptTypeSetupDto from, ApptTypeSetupDto to)
    {
        to.Id = from.Id;
        to.Name = from.Name;
        to.Colour = from.Colour;
        to.Category = from.Category;
        to.IsActive = from.IsActive;
        to.SortOrder = from.SortOrder;
        to.Paid = from.Paid;
        to.PayFrom = from.PayFrom;
        to.PayCode = from.PayCode;
        to.Billable = from.Billable;
        to.CheckIn = from.CheckIn;
        to.MeasuresPlace = from.MeasuresPlace;
        to.NoTimePenalty = from.NoTimePenalty;
        to.MedicationTick = from.MedicationTick;
        to.Km = from.Km;
        to.Travel = from.Travel;
        to.ClientRule = from.ClientRule;
        to.AtHouse = from.AtHouse;
        // A new list is made so the draft and Saved do not share one tag list.
        to.TagIds = [.. from.TagIds];
        to.CountsTowardSite = from.CountsTowardSite;
        to.CanRepeat = from.CanRepeat;
        to.ChangedFreely = from.ChangedFreely;
        to.TravelInside = from.TravelInside;
        to.NoCheckOutNote = from.NoCheckOutNote;
        to.DoneAtHome = from.DoneAtHome;
        to.ShownToClient = from.ShownToClient;
        to.OnTheDayCorrections = from.OnTheDayCorrections;
        to.OnLeave = from.OnLeave;
        to.ClaimsReadAs = from.ClaimsReadAs;
        to.Upcoming = from.Upcoming;
        return to;
    }
}
