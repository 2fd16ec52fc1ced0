namespace Raldalio.Application.Exceptions;

/// <summary>
/// Asked to open an account — for a new employee, a volunteer, a candidate —
/// with a sign-in name that already belongs to a ValraNix account. A platform
/// account is unique by sign-in name across everything, so there cannot be
/// another with the same one; the words say so plainly rather than leaking a
/// raw constraint failure.
/// </summary>
public sealed class PlatformAccountException(Guid accountId) : InvalidOperationException("This sign-in name belongs to a ValraNix account, so it cannot be used here.")
{
    /// <summary>The stable code the interface turns into words.</summary>
    public static string Code => "VALRANIX_ACCOUNT";

    /// <summary>
    /// The account that already holds the sign-in name, so a caller can point to it.
    /// </summary>
    public Guid AccountId { get; } = accountId;
}
