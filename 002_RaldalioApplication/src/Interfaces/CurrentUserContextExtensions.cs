namespace Raldalio.Application.Interfaces;

/// <summary>
/// The one place the impersonation boundary is computed. A user is viewing as
/// someone else — and therefore bound by that person's access — either
/// because a support admin has switched to them, or because the person
/// themselves has taken a non-admin role.
/// </summary>
public static class CurrentUserContextExtensions
{
    /// <summary>
    /// Either condition alone is enough, so a user with only a role override set is held to the
    /// narrower access even when no impersonation is in progress.
    /// </summary>
    public static bool IsViewingAs(this ICurrentUserContext user)
        => user.IsImpersonating || user.EffectiveRoleId != null;
}
