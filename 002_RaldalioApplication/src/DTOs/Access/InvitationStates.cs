namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// Where an account stands, as the invitation card says it.
/// One source so the card and the rule that allows a sign-in never
/// read the same word differently.
/// </summary>
public static class InvitationStates
{
    /// <summary>
    /// Each value is the member's own name, so renaming a member changes the stored and compared
    /// word as well.
    /// </summary>
    public const string NotInvited = nameof(NotInvited);
    public const string Waiting = nameof(Waiting);
    public const string Expired = nameof(Expired);
    public const string SetUp = nameof(SetUp);
}
