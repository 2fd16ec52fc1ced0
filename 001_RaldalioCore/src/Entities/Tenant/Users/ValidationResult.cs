namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>What a check of a user's record found: nothing, a warning to show, or a failure that stops the save.</summary>
public sealed record ValidationResult(bool IsValid, bool IsWarning, string? Message)
{
    public static ValidationResult Success() => new(true, false, null);
    public static ValidationResult Warning(string message) => new(true, true, message);
    public static ValidationResult Failure(string message) => new(false, false, message);
}
