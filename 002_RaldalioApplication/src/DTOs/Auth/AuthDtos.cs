using Raldalio.Core.Entities.Master;

namespace Raldalio.Application.DTOs.Auth;

public static class PasswordPolicy
{
    /// <summary>
    /// Rule for chosen passwords, separate from the temporary length.
    /// </summary>
    public const int MinimumLength = 8;
    /// <summary>
    /// How long a temporary password is.
    /// </summary>
    public const int TemporaryLength = 10;

    /// <summary>
    /// The characters a temporary password may draw on. Characters that are
    /// easily misread are left out — no <c>0</c>, <c>O</c>, <c>o</c>, <c>1</c>,
    /// <c>l</c>, <c>i</c> or <c>I</c>.
    /// </summary>
    public const string TemporaryAlphabet =
        "23456789abcdefghjkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ";

    public const int MinimumUsernameLength = 3;

    /// <summary>
    /// Generous enough for "firstname.surname".
    /// </summary>
    public const int MaximumUsernameLength = 64;

    /// <summary>
    /// Null when the name is usable; otherwise the reason it is refused.
    /// </summary>
    public static string? RefuseUsername(string? username)
    {
        // A null name is treated as empty so it is refused as missing rather than throwing;
        // leading and trailing spaces are trimmed before the length checks.
        var name = username?.Trim() ?? string.Empty;

        if (name.Length == 0) return "A sign-in name is required.";
        // Checks run in order and only the first failing reason is returned.
        if (name.Length < MinimumUsernameLength) return $"Too short — {MinimumUsernameLength} characters or more.";
        if (name.Length > MaximumUsernameLength) return $"Too long — {MaximumUsernameLength} characters or fewer.";
        // Runs after trimming, so only whitespace inside the name is refused, for example "ann
        // smith".
        if (name.Any(char.IsWhiteSpace)) return "A sign-in name cannot contain spaces.";

        return null;
    }

    /// <summary>
    /// One place the stored form is decided, so that signing in cannot be
    /// refused because somebody typed a capital letter.
    /// </summary>
    public static string NormaliseUsername(string? username)
        => (username ?? string.Empty).Trim().ToLowerInvariant();
}

public sealed record ComputerSetUpRequest(
    ComputerSignInKind Kind,
    string PublicKey,
    string ComputerName,
    string? Pin = null,
    Guid? Replaces = null);

public sealed record ComputerSetUpResponse(
    Guid    Id,
    ComputerSignInKind Kind,
    DateTime SetUpAt,
    Guid    UserAccountId,
    string  SignInName,
    Guid    TenantId,
    string  TenantName,
    int?    PinLeaseDays);

/// <summary>
/// Pin is optional and stays null when none is entered.
/// </summary>
public sealed record ComputerSignInRequest(string? Pin = null);

/// <summary>
/// A request that carries no data.
/// </summary>
public sealed record ComputerEmptyRequest;

public sealed record ComputerSignInResponse(
    Guid SessionId,
    Guid UserAccountId,
    string SignInName,
    Guid TenantId,
    string TenantName,
    List<TenantDto> Tenants,
    DateTime? PinLeaseEndsAt);

public sealed record ComputerRenewedResponse(Guid Id, DateTime PinLeaseEndsAt);
