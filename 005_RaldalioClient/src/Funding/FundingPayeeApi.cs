using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Funding;

/// <summary>A new payee's arrangement and the client it is paid for.</summary>
public sealed record NewFundingPayee(int ServiceClientId, SavePaymentArrangementRequest Request);

/// <summary>The payee form's calls, over the interface's payment arrangement calls.</summary>
public static class FundingPayeeApi
{
    /// <summary>Brings an archived arrangement back into use.</summary>
    public static Task ReinstateFundingPayeeAsync(this IRaldalioApiClient api, int arrangementId)
        => api.SetPaymentArrangementArchivedAsync(arrangementId, false);

    /// <summary>Adds the payee's arrangement for its client; gives back the arrangement added, by its id.</summary>
    public static async Task<PaymentArrangementDto> AddFundingPayeeAsync(this IRaldalioApiClient api, NewFundingPayee payee)
        => new() { Id = await api.CreatePaymentArrangementAsync(payee.ServiceClientId, payee.Request), ServiceClientId = payee.ServiceClientId };
}
