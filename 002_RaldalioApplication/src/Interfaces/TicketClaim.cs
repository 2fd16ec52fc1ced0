using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

// The outcome of claiming a page's single-use ticket.
public abstract record TicketClaim
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so a switch over None,
    /// Held, Repeat and Busy covers every claim.
    /// </summary>
    private TicketClaim()
    {
    }

    // No ticket was offered.
    public sealed record None : TicketClaim;

    // The claim was taken for this user account; Settle is called with the session the
    // claim produced.
    public sealed record Held(Guid UserAccountId, Action<SelectTenantResponse> Settle) : TicketClaim;

    // The same claim came again; Answer is the session it already produced.
    public sealed record Repeat(Guid UserAccountId, SelectTenantResponse Answer) : TicketClaim;

    // Another caller holds the claim.
    public sealed record Busy : TicketClaim;
}
