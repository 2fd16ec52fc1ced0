/*
 * Describes action sheets as plain data: each Field is one input and each Spec is a whole sheet,
 * with its heading words, its commit button and its list of fields. Ctx carries the house the
 * sheet acts on, plus whichever selected row, entry or other item the sheet concerns. Field and
 * Spec take several alias parameters for the same setting. Each record folds its aliases into one
 * property, so a sheet may use any alias.
 */
namespace Raldalio.Client.Residential;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Medications;

/// <summary>The acting-set — move a stint, a day off, close, or bring back — as a specification, not a component.</summary>
public static partial class HouseFlows
{
    public sealed partial record Option;

    /// <summary>
    /// A single sheet input. Key, Kind and Label must be given. For each folded property, the first
    /// non-null alias in the order written wins, so if two aliases are set, the earlier one is
    /// used.
    /// </summary>
    public sealed record Field(
        string Key,
        Kind Kind,
        string Label,
        bool Required = false,
        string? Value = null,
        IReadOnlyList<Option>? Options = null,
        string? Note = null,
        string? Placeholder = null,
        (string, string)? When = null,
        string? Tone = null,
        IReadOnlyList<(string, string)>? Rows = null,
        string? Source = null,
        bool Half = false,
        string? Accept = null,
        bool AllRequired = false,
        // The other names the sheets give the same inputs, and the display flags they set.
        bool Req = false, string? Init = null, string? current = null,
        IReadOnlyList<Option>? Opts = null, IReadOnlyList<Option>? options = null, IReadOnlyList<Option>? Choices = null,
        string? Help = null, string? Hint = null, string? note = null, string? help = null, string? Rule = null,
        string? placeholder = null, string? Watermark = null, string? Ph = null,
        (string, string)? WhenParent = null, (string, string)? ShowWhen = null, (string, string)? when = null,
        (string, string)? Cond = null, (string, string)? only = null,
        string? color = null, string? Opt = null,
        IReadOnlyList<(string, string)>? Defs = null, IReadOnlyList<(string, string)>? rows = null,
        IReadOnlyList<(string, string)>? Pairs = null, IReadOnlyList<(string, string)>? Facts = null,
        string? Parent = null, string? RefSource = null, string? accept = null,
        bool Mono = false, bool Optional = false, bool optional = false, bool ShowWhenChoice = false,
        bool IsNullable = false, bool live = false, bool Snug = false, bool SaveOnBlur = false, bool Quarter = false)
    {
        // This is true if either spelling is set, so Req = true alone makes the input required.
        public bool Required { get; init; } = Required || Req;
        // If both are set, Value is used ahead of Init. Current is used only when the other two
        // are null.
        public string? Value { get; init; } = Value ?? Init ?? current;
        // Of the four option lists, only the first non-null one is used; the lists are never
        // merged.
        public IReadOnlyList<Option>? Options { get; init; } = Options ?? Opts ?? options ?? Choices;
        // A sheet that gives both a hint and help shows the help under the input and the hint in it.
        public string? Note { get; init; } = Note ?? note ?? help ?? Help ?? Rule ?? Hint;
        // The hint only becomes the placeholder when the capitalised Help is present. Lowercase
        // help does not trigger this. For example, Help = "a" and Hint = "b" give Note "a" and
        // Placeholder "b". Hint alone gives Note "b" and no placeholder from it.
        public string? Placeholder { get; init; } = Placeholder ?? placeholder ?? Watermark ?? Ph ?? (Help is not null ? Hint : null);
        // This is a pair naming another input and a value, taken from the first alias given.
        public (string, string)? When { get; init; } = When ?? WhenParent ?? ShowWhen ?? when ?? Cond ?? only;
        public string? Tone { get; init; } = Tone ?? color ?? Opt;
        // Label and value pairs, taken from the first of five aliases that is not null.
        public IReadOnlyList<(string, string)>? Rows { get; init; } = Rows ?? Defs ?? rows ?? Pairs ?? Facts;
        // The parent or reference source; Source is used ahead of Parent, and Parent ahead of
        // RefSource.
        public string? Source { get; init; } = Source ?? Parent ?? RefSource;
        // The accept filter may be given in either capitalisation.
        public string? Accept { get; init; } = Accept ?? accept;
        /// <summary>The input may be left empty whatever the rest of the sheet holds.</summary>
        public bool Optional { get; init; } = Optional || optional;
    }

    /// <summary>
    /// One whole sheet. Field order in Fields is the order the list holds.
    /// </summary>
    public sealed record Spec(
        string Id,
        string Eyebrow,
        string Title,
        string Commit,
        IReadOnlyList<Field> Fields,
        bool Danger = false,
        string Done = "Saved",
        bool Blocked = false,
        // The other names the sheets give the same words and marks.
        string? Success = null, string? notice = null, string? WhenDone = null,
        bool danger = false, bool Destructive = false, bool Delete = false, bool block = false,
        /// <summary>The sheet offers its one button alone, with no cancel beside it.</summary>
        bool SoleButton = false)
    {
        /// <summary>
        /// Any one of the four danger aliases marks the sheet as dangerous.
        /// </summary>
        public bool Danger { get; init; } = Danger || danger || Destructive || Delete;
        /// <summary>
        /// The aliases come before Done here, because Done defaults to "Saved" and is never null.
        /// For example, Success = "Moved" gives "Moved" even when Done is also set.
        /// </summary>
        public string Done { get; init; } = Success ?? notice ?? WhenDone ?? Done;
        /// <summary>
        /// The sheet is blocked if either Blocked or block is true.
        /// </summary>
        public bool Blocked { get; init; } = Blocked || block;
    }

    public sealed partial record Ctx(
        HouseDto House,
        ResidentRowDto? Resident = null,
        FormerResidentDto? Former = null,
        RoomRowDto? Room = null,
        AbsenceRowDto? Absence = null,
        StintRowDto? Stint = null,
        HouseNotesDto? Notes = null,
        HouseNoteDto? Note = null,
        HouseBriefingDto? Briefing = null,
        HouseFundDto? Fund = null,
        FundEntryDto? Entry = null,
        FundReceiptDto? Receipt = null,
        HousePropertyDto? Property = null,
        HouseSafetyDto? Safety = null,
        HouseItemDto? Item = null,
        bool Belonging = false,
        MaintenanceTaskDto? Task = null,
        HouseUtilityDto? Utility = null,
        HouseTradeDto? Trade = null,
        HazardDto? Hazard = null,
        int? SubId = null,
        FireLogDto? FireLog = null,
        DamageReportDto? Damage = null,
        PlaceBoardDto? Board = null,
        BoardResidentDto? MedResident = null,
        BoardLineDto? MedLine = null,
        MedicationRound? MedRound = null,
        SiteDto? Site = null,
        IReadOnlyList<HouseChoiceDto>? Loose = null,
        ApptHouseRosterDto? Roster = null,
        ApptResidentTimeDto? ResidentTime = null,
        (DateTime Start, DateTime End)? ResidentSpan = null);
}
