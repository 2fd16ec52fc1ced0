using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// User groups that mean "we don't know" rather than a real group.
/// </summary>
public static class UserGroupBuckets
{
    /// <summary>
    /// Compared as an exact string, including its case and space.
    /// </summary>
    public const string NotRecorded = "Not recorded";
}
