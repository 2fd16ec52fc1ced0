using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>
/// Where to go to give a party an email address, so a payment advice can be sent to them.
///
/// <para>A client's address is held on their own page; a payee's on the payment-information record
/// the provider holds for them. Both have an email tick against them, so the advice that has been
/// held adds the address where it lives, saves it, and sends, rather than left to be done from a
/// list of paths.</para>
///
/// <example><code>
/// var place = PaymentAdviceParties.For(partyName, claims, canOpenPaymentInformation: true);
/// if (place is not null)
///     navigation.NavigateTo(place.Route);
/// </code></example>
/// </summary>
public static class PaymentAdviceParties
{
    /// <summary>Where this party is edited, and what the page is called.</summary>
    public sealed record Destination(string Route, string Title, bool IsClient);

    /// <summary>
    /// The place to add an address for <paramref name="party"/>, or <c>null</c> when there is none:
    /// the party is not on this batch, or the user cannot open its page. A client is reached through
    /// their own record; anyone else through the payment-information record, which needs Funding
    /// permission rather than Client permission.
    /// </summary>
    public static Destination? For(string party, IEnumerable<DirectCreditClaimDto> claims, bool canOpenPaymentInformation)
    {
        // The first claim that matches wins, in the order given. A client match and a payee match
        // are tested on each claim in turn, so whichever appears first decides the destination.
        foreach (var claim in claims)
        {
            // A client claim counts only with a positive client id, so a claim with no client
            // record behind it is skipped rather than producing a route to id zero.
            if (claim.Route == DirectCreditRoute.Client
                && Same(claim.ClientName, party) && claim.ServiceClientId > 0)
            {
                return new(ClientRoute(claim.ServiceClientId), $"Open {party}'s profile to add an email address", IsClient: true);
            }
            // A payee claim needs a payment-information id above zero; a null id fails the pattern
            // and the loop moves on.
            if (claim.Route == DirectCreditRoute.Payee
                && Same(claim.PayeeName, party) && claim.PaymentInformationId is > 0)
            {
                // Without Funding permission this returns null at once, rather than searching on
                // for a later claim the user could open.
                return canOpenPaymentInformation
                    ? new(PaymentInformationRoute(claim.PaymentInformationId.Value), $"Open {party}'s payment information record to add an email address", IsClient: false)
                    : null;
            }
        }
        // Reached when nothing in the batch names this party, including when the batch is empty.
        return null;
    }

    /// <summary>The person's page, on its Information tab, where the email address is held.</summary>
    public static string ClientRoute(int clientId) => $"/people/{clientId}?tab=information";

    /// <summary>
    /// The Payments tab, with <c>payee</c> put on the query so the page opens the record for editing
    /// rather than waiting to be told where to go. The id spares the page a lookup.
    /// </summary>
    public static string PaymentInformationRoute(int paymentInformationId) =>
        $"/funding?tab=payments&payee={paymentInformationId}";

    /// <summary>
    /// Names are compared ordinally and case-insensitively, so "Ann Lee" matches "ANN LEE". Two
    /// nulls also compare equal.
    /// </summary>
    private static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
