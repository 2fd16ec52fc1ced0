using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// The User Index download. Built by the same query as the page it came
/// from, so sort, search and chips are whatever the screen showed.
/// </summary>
public sealed class UserExportDto
{
    /// <summary>Every row the filters matched, not just those returned.</summary>
    public int TotalCount { get; set; }
    /// <summary>
    /// Set when the match exceeds Cap; TotalCount still reports the full figure, so it can be
    /// larger than Rows.Count.
    /// </summary>
    public bool TooMany { get; set; }
    /// <summary>Just under the export endpoint's own cap, whose limit rejects rather than clamps.</summary>
    public int Cap { get; set; }
    /// <summary>"the management area you can see" on every export, the way the index states it.</summary>
    public bool ShowsInformation { get; set; }
    /// <summary>Names who may see birth dates, so a column cannot say it shows one and deliver blanks.</summary>
    public bool ShowsBirthDate { get; set; }
    /// <summary>Names who is seeing the employment fields, for the same reason.</summary>
    public bool ShowsHumanResources { get; set; }
    /// <summary>
    /// Holds at most Cap rows, in the screen's sort order.
    /// </summary>
    public List<UserExportRowDto> Rows { get; set; } = [];
}

public sealed class UserExportRowDto
{
    public int Id { get; set; }
    /// <summary>
    /// Empty string rather than null, so the writer can print the name without a guard.
    /// </summary>
    public string Name { get; set; } = "";
    public string? LegalName { get; set; }
    /// <summary>
    /// Tells the writer whether Identifier holds a birth date or a Human Resources number.
    /// </summary>
    public UserType Kind { get; set; }
    public string? Position { get; set; }
    public AuthorityLevel? AuthorityLevel { get; set; }
    public string? Team { get; set; }
    public string? LedBy { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool Current { get; set; }
    public DateTime? EndedOn { get; set; }
    public Gender? Gender { get; set; }
    public string? HomeAddress { get; set; }
    public string? Ethnicities { get; set; }
    public string? Languages { get; set; }
    public DateTime? StartDate { get; set; }

    /// <summary>Birth date for a client, Human Resources number for a person.</summary>
    public string? Identifier { get; set; }

    /// <summary>Null where the exporting user may not see it; <see cref="UserExportDto.ShowsBirthDate"/> names that rule.</summary>
    public DateTime? DateOfBirth { get; set; }

    // Human Resources employment fields, null where the exporting user may not
    // see them. EmploymentType travels as the enum itself, like Gender —
    // a spreadsheet wants the value the person holds, and the offboarding specs
    // read off it — so the writer owns the wording, as it does for Gender.
    public EmploymentType? EmploymentType { get; set; }
    public DateTime? VisaExpiry { get; set; }
    public PoliceCheckStatus? PoliceCheck { get; set; }
    public DateTime? PoliceCheckDate { get; set; }
    public DateTime? PoliceCheckExpiry { get; set; }
    public DateTime? DriversLicenceExpiry { get; set; }
    /// <summary>
    /// Null both when no value is held and when the exporting user may not see it;
    /// ShowsHumanResources separates the two.
    /// </summary>
    public int? SectorLevel { get; set; }
}

/// <summary>What the client downloaded and why, so it reaches the access audit.</summary>
public sealed class ExportLogRequest
{
    public string What { get; set; } = "";
    public string Format { get; set; } = "";
    /// <summary>
    /// Null when no row count applies, for example when no file was produced.
    /// </summary>
    public int? Rows { get; set; }
    /// <summary>
    /// The person's record the file came from, when the export was run from one.
    /// The grid's export leaves this unset, since its rows span many people.
    /// </summary>
    public int? SubjectUserId { get; set; }

    /// <summary>
    /// The filter chips on the grid being exported, as shown. Null when no file
    /// was produced.
    /// </summary>
    public string? Where { get; set; }
}
