namespace Raldalio.Client.Funding;

/// <summary>The payee form's calls, over the interface's payment arrangement calls.</summary>
public static class FundingPayeeApi
{
    /// <summary>Brings an archived arrangement back into use.</summary>
    public static Task ReinstateFundingPayeeAsync(this IRaldalioApiClient api, int arrangementId)
        => api.SetPaymentArrangementArchivedAsync(arrangementId, false);
}
