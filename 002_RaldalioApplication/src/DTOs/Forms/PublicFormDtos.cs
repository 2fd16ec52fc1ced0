namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// What the landing page gets back. It knows only two things — which tenant
/// the entrance belongs to and what state to be in — because at this point
/// there is no session to read anything from.
/// </summary>
public sealed record PublicOpenDto
{
    /// <summary>
    /// Defaults to "gone", so a response built without setting State never reads as a usable
    /// entrance.
    /// </summary>
    public string State { get; init; } = "gone";
    /// <summary>
    /// Empty rather than null, so the page can always read a tenant value even when the entrance is
    /// unknown.
    /// </summary>
    public string Tenant { get; init; } = "";

    /// <summary>The first name from a live invite, shown as "Hi {FirstName}". Null if there isn't one.</summary>
    public string? FirstName { get; init; }

    /// <summary>The mask the code went to, as stored on our side. Not a full number or address.</summary>
    public string? CodeSentTo { get; init; }

    public bool CanEmailInstead { get; init; }

    /// <summary>Populated only when <see cref="State"/> is "locked".</summary>
    public int? LockedMinutes { get; init; }

    public string? Privacy { get; init; }

    /// <summary>Store name and phone, shown on the "set someone up for you" branch.</summary>
    public string? Contact { get; init; }
}

public sealed record PublicCodeRequest(string Code);
public sealed record PublicResendRequest(bool ByEmail);

public sealed record PublicVerifyDto
{
    public PublicVerifyDto() { }

    public bool Ok { get; init; }

    /// <summary>"code" or "form" when Ok; one of the landing states when not.</summary>
    public string State { get; init; } = "code";

    /// <summary>
    /// Starts at 3, so a result that never sets TriesLeft reports the full allowance rather than
    /// zero.
    /// </summary>
    public int TriesLeft { get; init; } = 3;
    public int? LockedMinutes { get; init; }

    /// <summary>When not Ok — the page shows this instead of guessing at the state from how it was rejected.</summary>
    public string? Message { get; init; }

    /// <summary>
    /// Session comes only with a verify result; before that the public endpoints have nothing to
    /// identify the caller.
    /// </summary>
    public string? Session { get; init; }
    public PublicFormDto? Form { get; init; }

    /// <summary>The person being invited — see <see cref="PublicEmploymentDto"/>.</summary>
    public PublicEmploymentDto? Employment { get; init; }
}
