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
    /// One input on an action form, identified by Key. When holds a pair of strings that appears to
    /// gate visibility on another field's value, but the code shown does not say how it is read.
    /// Only Key, Kind and Label are mandatory; every other property defaults to null or false.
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
        bool AllRequired = false);

    /// <summary>
    /// One staff action as data. Done falls back to "Saved" when no other text is given. Danger and
    /// Blocked default to false, and Fields keeps the order it is given in.
    /// </summary>
    public sealed record Spec(
        string Id,
        string Eyebrow,
        string Title,
        string Commit,
        IReadOnlyList<Field> Fields,
        bool Danger = false,
        string Done = "Saved",
        bool Blocked = false);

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
