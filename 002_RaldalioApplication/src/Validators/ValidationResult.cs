namespace Raldalio.Application.Validators;

/// <summary>
/// What a validator found: valid, valid with a warning to show, or not valid and why.
/// </summary>
public sealed record ValidationResult(bool IsValid, string? Message = null, bool IsWarning = false)
{
    public static ValidationResult Success() => new(true);

    public static ValidationResult Failure(string message) => new(false, message);

    /// <summary>The change may go ahead, with the message shown.</summary>
    public static ValidationResult Warning(string message) => new(true, message, IsWarning: true);
}
