using System;
using Raldalio.Core.Forms;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One send of a survey: who it went to (<see cref="Audience"/> and
/// <see cref="TeamIds"/>; where they find it - see <see cref="Channel"/>),
/// how long they have (<see cref="DueOn"/>, with a reminder on
/// <see cref="RemindOn"/>), and how private it is (<see cref="Privacy"/>).
/// <see cref="PreviousSendId"/> is the earlier send this one repeats, when it
/// does.
/// </summary>
public class FormSurveySend
{
    public int Id { get; set; }

    /// <summary>
    /// Number is separate from Id, which is the row key.
    /// </summary>
    public int Number { get; set; }

    public int FormTypeId { get; set; }

    public int FormDefinitionId { get; set; }

    /// <summary>
    /// Audience and TeamIds together say who the send went to.
    /// </summary>
    public SurveyAudience Audience { get; set; }

    public SurveyPrivacy Privacy { get; set; }

    /// <summary>
    /// Least is an int whose meaning depends on Privacy.
    /// </summary>
    public int Least { get; set; }

    /// <summary>
    /// TeamIds is kept as a single string, not as separate rows.
    /// </summary>
    public string TeamIds { get; set; }

    public int SentByUserId { get; set; }

    public DateTime SentAt { get; set; }

    /// <summary>
    /// DueOn is required, while RemindOn is optional and null means no reminder.
    /// </summary>
    public DateTime DueOn { get; set; }

    public DateTime? RemindOn { get; set; }

    /// <summary>
    /// Null until the reminder has gone out.
    /// </summary>
    public DateTime? RemindedAt { get; set; }

    /// <summary>
    /// ClosedAt and ClosedByUserId stay null while the send is open.
    /// </summary>
    public DateTime? ClosedAt { get; set; }

    public int? ClosedByUserId { get; set; }

    /// <summary>
    /// Null for a first send; otherwise the Id of the send this one repeats.
    /// </summary>
    public int? PreviousSendId { get; set; }

    /// <summary>Where the people it went to can find it; see <see cref="SurveyChannel"/>.</summary>
    public SurveyChannel Channel { get; set; }

    /// <summary>
    /// ScopeLine starts as empty text, never null.
    /// </summary>
    public string ScopeLine { get; set; } = "";

    /// <summary>
    /// A fingerprint of the token needed to open this send's address from outside.
    /// </summary>
    public string LinkHash { get; set; }

    /// <summary>The token itself, encrypted; see <see cref="LinkHash"/>.</summary>
    public string LinkSealed { get; set; }
}
