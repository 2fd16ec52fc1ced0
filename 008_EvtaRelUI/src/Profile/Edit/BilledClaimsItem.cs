using Raldalio.Application.DTOs.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>A row of a funder's billing: one line billed for a client.</summary>
public sealed class BilledClaimsItem : EditItem
{
    /// <summary>Opens the row for <paramref name="line"/>, billed for the client <paramref name="clientId"/>.</summary>
    public BilledClaimsItem(FunderBillingLineDto line, int clientId) { Line = line; ClientId = clientId; }
    /// <summary>The row's figures.</summary>
    public FunderBillingLineDto Line { get; }
    /// <summary>The client the claim is for.</summary>
    public int ClientId { get; }
}
