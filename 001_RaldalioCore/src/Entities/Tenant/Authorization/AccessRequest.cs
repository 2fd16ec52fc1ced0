using System;
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class AccessRequest
{
    public int Id { get; set; }
    public int RequesterUserId { get; set; }

    /// <summary>The user whose record is being asked about.</summary>
    public int SubjectUserId { get; set; }

    /// <summary>The whole profile, or named sections. Never a single note.</summary>
    public bool WholeProfile { get; set; }

    /// <summary>Comma-joined section ids when not whole profile.</summary>
    public string SectionKeys { get; set; } = string.Empty;

    /// <summary>Always required, free text, max 200.</summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>The number of days the approver picked for allowed access.</summary>
    public int Days { get; set; }

    /// <summary>The number of days asked for. Null unless the access length allowed amending.</summary>
    public int? AskedDays { get; set; }

    /// <summary>
    /// The user expected to decide; ClosedByUserId records who actually closed it.
    /// </summary>
    public int DeciderUserId { get; set; }
    public AccessRequestStatus Status { get; set; }
    public DateTime RequestedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public int? ClosedByUserId { get; set; }
    public string? DecisionNote { get; set; }
    /// <summary>
    /// Set when access is granted; EndedAt marks an early end before this time.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>Set when Raldalio cut an allowance short; null while it still stands.</summary>
    public DateTime? EndedAt { get; set; }
    public int? EndedByUserId { get; set; }

    /// <summary>
    /// Splits SectionKeys on commas, trimming and dropping blanks. "a, b,,c" gives a, b, c; an
    /// empty string gives an empty list.
    /// </summary>
    public IReadOnlyList<string> Sections =>
        SectionKeys.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
