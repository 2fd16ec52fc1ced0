using Raldalio.Core.Funding;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// A payment refused for a reason the organisation has a name for and a place
/// to put. Says its own sentence, and carries the code so the interface speaks
/// it in its own language.
///
/// Thrown rather than returned, because returning it would mean every caller
/// in between repeating the rule — and the paper trail writing the refusal
/// would have to fetch the shift again to learn what was refused.
/// </summary>
public sealed class PaymentsRefusalException : InvalidOperationException
{
    /// <summary>
    /// Stable code from the refusal, for the interface to put into its own words.
    /// </summary>
    public string Code { get; }

    public PaymentsRefusalException(string code, string message) : base(message)
    {
        Code = code;
    }

    /// <summary>
    /// Copies the refusal's code and words, so the two constructors produce the same exception.
    /// </summary>
    public PaymentsRefusalException(PaymentRefusal refusal) : this(refusal.Code, refusal.Words)
    {
    }

    /// <summary>The code, if this is one of ours, and null otherwise.</summary>
    public static string? CodeOf(Exception ex) => (ex as PaymentsRefusalException)?.Code;
}
