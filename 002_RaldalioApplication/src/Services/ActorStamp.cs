using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Services;

/// <summary>
/// How a save says who made it: the person behind it, and the agency login that was typed at
/// sign-in when there is one.
/// </summary>
public static class ActorStamp
{
    /// <summary>
    /// Who is credited in the database: the real person when acting for someone else, otherwise
    /// the effective user.
    /// </summary>
    public static int? WriterId(ICurrentUserContext user) =>
        user.ActingForUserId != null ? user.RealUserId : user.EffectiveUserId;

    /// <summary>
    /// The name of the agency login that <paramref name="user"/> typed at sign-in, or null when
    /// there is no such login or it has no name.
    /// </summary>
    public static string? ActorName(ICurrentUserContext user) =>
        user.AgencyLoginId != null && !string.IsNullOrWhiteSpace(user.AgencyActorName)
            ? user.AgencyActorName
            : null;

    /// <summary>
    /// How the two belong in one stamp: the login, then the person in brackets, as
    /// "<paramref name="actorName"/> (<paramref name="writerName"/>)". Without a login name the
    /// person stands alone.
    /// </summary>
    public static string Shown(string? actorName, string writerName) =>
        string.IsNullOrWhiteSpace(actorName) ? writerName : $"{actorName.Trim()} ({writerName})";
}
