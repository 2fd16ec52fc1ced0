using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// Raised when a Service cannot be saved without breaking one of the
/// organisation's rules, and the person saving it is not entitled to break
/// them. Carries every rule that was broken, not the first one found —
/// somebody leaving a service closed by accident is better sent back with
/// all of it than given one correction at a time.
/// </summary>
public sealed class ServiceRuleException(IReadOnlyList<string> rules) : InvalidOperationException(string.Join(" ", rules))
{
    /// <summary>
    /// The message joins every broken rule with spaces, and Rules keeps them separately.
    /// </summary>
    public const string ErrorCode = "SERVICE_RULE";

    public IReadOnlyList<string> Rules { get; } = rules;
}
