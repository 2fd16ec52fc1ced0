using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Withdrawing a requested termination.
/// </summary>
public class CancelTerminationRequest
{
    /// <summary>
    /// The error message below repeats 500 as text; change both together.
    /// </summary>
    public const int NoteMaxLength = 500;

    /// <summary>
    /// Nullable so that a missing choice fails Required instead of defaulting to the enum's zero
    /// value.
    /// </summary>
    [Required(ErrorMessage = "Pick why the request is being withdrawn.")]
    public TerminationWithdrawalReason? Reason { get; set; }

    [StringLength(NoteMaxLength, ErrorMessage = "Keep the note to 500 characters.")]
    public string? Note { get; set; }
}

/// <summary>
/// Re-employing someone who previously worked here.
/// </summary>
public class RehireRequest
{
    /// <summary>
    /// Each field is nullable so Required can catch an omitted value; a non-nullable type would
    /// bind to zero or MinValue and pass.
    /// </summary>
    [Required(ErrorMessage = "Give the date the new engagement starts.")]
    public DateTime? StartDate { get; set; }

    [Required(ErrorMessage = "Pick the employment type.")]
    public EmploymentType? EmploymentType { get; set; }

    [Required(ErrorMessage = "Pick the position.")]
    public int? PositionId { get; set; }

    [Required(ErrorMessage = "Pick the team they return to.")]
    public int? PrimaryTeamId { get; set; }
}

/// <summary>
/// Undoing a termination.
/// </summary>
public class UndoTerminationRequest
{
    /// <summary>
    /// The primary team of the engagement that is switched back on.
    /// </summary>
    public int? PrimaryTeamId { get; set; }
}
