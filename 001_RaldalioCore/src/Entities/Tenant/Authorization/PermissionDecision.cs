using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// One row per permission key actually taken past the assessment questionnaire:
/// the answer was yes, or someone decided the question personally. A question
/// nobody reaches has no row at all — keys unassessed for a user are those with
/// no row here, and atoms added later show up the same way without any record
/// being created for them. AddedAt/DecidedAt/DecidedByUserId only say when a key
/// acted for the user and by whose hand; never a queue of permissions seen and
/// declined.
/// </summary>
public class PermissionDecision
{
    public int Id { get; set; }
    /// <summary>
    /// A key with no row has not been assessed for the user.
    /// </summary>
    public string PermissionKey { get; set; } = string.Empty;
    public DateTime AddedAt { get; set; }
    public DateTime? DecidedAt { get; set; }
    /// <summary>
    /// Null together with DecidedAt when the key came from a yes answer rather than a personal
    /// decision.
    /// </summary>
    public int? DecidedByUserId { get; set; }
}
