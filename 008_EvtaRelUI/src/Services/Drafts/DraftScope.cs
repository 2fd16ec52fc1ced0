namespace EvtaRel.UI.Services.Drafts;

/// <summary>
/// A ScopeType of the form "ProfileEdit:section" names the type and section at once, so
/// CompositeKey for a profile scope holds three or more colon-separated parts.
/// </summary>
public sealed record DraftScope(string ScopeType, string ScopeKey)
{
    /// <summary>
    /// A profile tab's editing session: each section is its own scope, so two sections open
    /// at once keep separate drafts.
    /// </summary>
    public const string ProfileEditPrefix = "ProfileEdit:";

    /// <summary>The type and key together.</summary>
    public string CompositeKey => ScopeType + ":" + ScopeKey;

    /// <summary>The section of a <c>ProfileEdit:</c>-family scope, when this is one.</summary>
    public string? ProfileSection =>
        ScopeType.StartsWith(ProfileEditPrefix, StringComparison.Ordinal)
            && ScopeType.Length > ProfileEditPrefix.Length
            ? ScopeType[ProfileEditPrefix.Length..]
            : null;

    /// <summary>The client a <c>ProfileEdit:</c>-family scope belongs to --- which is what
    /// stops a draft being drawn into another client's page.</summary>
    public int? ProfileUserId =>
        ProfileSection is not null && int.TryParse(After("User:"), out int id) ? id : null;

    /// <summary>
    /// A tree the user holds open: <c>ScopeKey</c> carries the tenant and the assessment's id.
    /// </summary>
    public const string AssessmentType = "Assessment";

    /// <summary>
    /// One supervision note being written: <c>ScopeKey</c> carries the tenant and the note's
    /// supervision key.
    /// </summary>
    public const string SupervisionNoteType = "SupervisionNote";

    /// <summary>
    /// A published form's answers in flight: <c>ScopeKey</c> carries the tenant and the
    /// form's id.
    /// </summary>
    public const string FormAnswersType = "FormAnswers";

    public static DraftScope ForProfileEdit(int userId, string section) =>
        new(ProfileEditPrefix + section, $"User:{userId}");

    /// <summary>The tenant-qualified form; without a tenant it is the two-argument one.</summary>
    public static DraftScope ForProfileEdit(Guid? tenantId, int userId, string section) =>
        tenantId is { } tenant
            ? new(ProfileEditPrefix + section, $"{tenant:N}:User:{userId}")
            : ForProfileEdit(userId, section);

    public static DraftScope ForPersonCreate() => new("PersonCreate", "New");

    /// <summary>The team management page's inline team editor.</summary>
    public static DraftScope ForTeamEdit(int teamId) => new("TeamEdit", $"Team:{teamId}");

    /// <summary>
    /// <paramref name="tenantId"/> qualifies the key, so the same id in two tenants names two
    /// scopes; without one the key carries a fixed placeholder instead.
    /// </summary>
    public static DraftScope ForAssessment(Guid? tenantId, int assessmentId) =>
        new(AssessmentType, $"{tenantId?.ToString("N") ?? "tenant"}:Assessment:{assessmentId}");

    /// <summary>
    /// <paramref name="tenantId"/> required and null-tolerant exactly as on
    /// <see cref="ForAssessment"/>: the supervision key is unique within one tenant but not
    /// across them.
    /// </summary>
    public static DraftScope ForSupervisionNote(Guid? tenantId, string supervisionKey) =>
        new(SupervisionNoteType, $"{tenantId?.ToString("N") ?? "tenant"}:Supervision:{supervisionKey}");

    /// <summary>
    /// <paramref name="tenantId"/> required and null-tolerant exactly as on
    /// <see cref="ForAssessment"/> and <see cref="ForSupervisionNote"/> for the same reason:
    /// the form's key is unique within one tenant but not across them.
    /// </summary>
    public static DraftScope ForFormAnswers(Guid? tenantId, int formId) =>
        new(FormAnswersType, $"{tenantId?.ToString("N") ?? "tenant"}:Form:{formId}");

    /// <summary>The form a <c>FormAnswers:</c> scope belongs to.</summary>
    public int? FormId =>
        ScopeType == FormAnswersType
            && ScopeKey.LastIndexOf(":Form:", StringComparison.Ordinal) is var at and >= 0
            && int.TryParse(ScopeKey[(at + 6)..], out int id)
            ? id
            : null;

    /// <summary>The assessment a <see cref="ForAssessment"/> scope holds open.</summary>
    public int? AssessmentId =>
        ScopeType == AssessmentType && int.TryParse(After(":Assessment:"), out int id) ? id : null;

    /// <summary>The supervision note a <see cref="ForSupervisionNote"/> scope is for.</summary>
    public string? SupervisionKey =>
        ScopeType == SupervisionNoteType && After(":Supervision:") is { Length: > 0 } key
            ? key
            : null;

    /// <summary>
    /// What follows the LAST occurrence of <paramref name="marker"/> in <c>ScopeKey</c>, or
    /// null when it does not occur.
    /// </summary>
    private string? After(string marker)
    {
        // The last occurrence is used so that markers inside a tenant prefix are never matched
        // first; a marker at the very end yields an empty string, not null.
        int at = ScopeKey.LastIndexOf(marker, StringComparison.Ordinal);
        return at < 0 ? null : ScopeKey[(at + marker.Length)..];
    }
}
