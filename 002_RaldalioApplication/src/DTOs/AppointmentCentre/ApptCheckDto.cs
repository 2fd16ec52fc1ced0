using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One note in the save review.
/// </summary>
public sealed class ApptCheckDto
{
    public ApptCheckCode Code { get; set; }
    public ApptCheckLevel Level { get; set; }
    public int? PersonId { get; set; }
    public DateTime? Date { get; set; }

    /// <summary>
    /// What is wrong, in plain words.
    /// </summary>
    public string Text { get; set; } = "";

    public ApptCheckFixDto Fix { get; set; }
    public bool Answered { get; set; }

    public ApptClientHoursDto Hours { get; set; }

    /// <summary>
    /// Defaults to empty, never null, so a note without a tab still renders.
    /// </summary>
    public string Label { get; set; } = "";
}

/// <summary>
/// The tab and the day a note is about, so the person can be taken there.
/// </summary>
public sealed class ApptCheckFixDto
{
    /// <summary>
    /// Both ends are nullable, so a note need not point at a day at all.
    /// </summary>
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public string Label { get; set; } = "";
}
