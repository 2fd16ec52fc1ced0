using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// A section's record-status rule: one row for
/// the section's whole dated page, with Scope decided by the date of what is
/// reached. The dated roots carry no staff tie, so
/// the rule is a standing fact — there is no person to record attendance
/// against. SectionKey is an open string, our pattern, no fixed values.
/// </summary>
public class SectionRule
{
    /// <summary>
    /// One row per section, keyed by SectionKey.
    /// </summary>
    public string SectionKey { get; set; } = string.Empty;
    public OwnPeopleScope Scope { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
