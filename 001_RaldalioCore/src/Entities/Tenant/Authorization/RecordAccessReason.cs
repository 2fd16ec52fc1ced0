using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// One reason the viewer gave for opening someone else's record — recorded
/// once, the first time they open that record, so arriving at a person again
/// or another section never asks again.
///
/// Read the other way: one row, every viewer and reason on it. Scoped to the
/// client, because that is where the roster already links two people; outside
/// Clients no code path calls the Recorder.
/// </summary>
public class RecordAccessReason
{
    /// <summary>
    /// One row per reason; a lapsed row is never renewed, so one viewer and subject can hold
    /// several.
    /// </summary>
    public int Id { get; set; }
    public int ViewerUserId { get; set; }
    public int SubjectUserId { get; set; }
    public string Reason { get; set; } = string.Empty;
    public DateTime GivenAt { get; set; }

    /// <summary>
    /// The browser tab session the reason was given in (the wasm session
    /// service's await id, kept in sessionStorage). Scoped to one tab, so it
    /// never reaches another tab or a new login in the same tab; null for any
    /// lifetime other than SessionWithExpiry.
    /// </summary>
    public Guid? SessionId { get; set; }

    /// <summary>
    /// When a SessionWithExpiry reason stops counting. Null for every other
    /// lifetime — Session ends with the session instead, and the two rest-of-day
    /// lifetimes copy the expiry the approver gave, read from
    /// AccessRequestSettings when the reason is recorded. Lapsed rows are never
    /// renewed, so a fresh reason in the session records a new row and one
    /// record can hold its older lapsed one behind the newer one.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }
}
