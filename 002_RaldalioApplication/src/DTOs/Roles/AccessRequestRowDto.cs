/*
 * Carries one access request as a row of plain properties with no logic of its own. Strings start
 * empty rather than null, the decision and end fields are nullable, and State starts as the text
 * "waiting".
 */
namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// One access request row: its subject, asker, what was asked, the
/// decision and its end, and its state.
/// </summary>
public class AccessRequestRowDto
{
    public int Id { get; set; }

    public DateTime SentAt { get; set; }

    public string SubjectName { get; set; } = string.Empty;

    public string SubjectKind { get; set; } = string.Empty;

    public int SubjectUserId { get; set; }

    public string What { get; set; } = string.Empty;

    public string AskerName { get; set; } = string.Empty;

    public int AskerUserId { get; set; }

    public string AskerPosition { get; set; } = string.Empty;

    public List<int> Gives { get; set; } = new();

    public int Days { get; set; }

    public string Reason { get; set; } = string.Empty;

    public string? DecidedByName { get; set; }

    public DateTime? DecidedAt { get; set; }

    public string? DeclineNote { get; set; }

    public string? EndedByName { get; set; }

    public DateTime? EndedAt { get; set; }

    public int? AskedDays { get; set; }

    public System.DateTime? Until { get; set; }

    /// <summary>
    /// State is free text, so a row built without setting it reads as waiting, and nothing here
    /// limits it to known values.
    /// </summary>
    public string State { get; set; } = "waiting";
}
