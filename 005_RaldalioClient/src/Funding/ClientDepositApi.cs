using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// The profile's deposit actions, over the ledger's deposit calls. A refusal the office sends back
/// is thrown as an <see cref="ApiException"/>, so a save that does not throw has been recorded.
/// </summary>
public static class ClientDepositApi
{
    public static async Task AddClientDepositAsync(this IRaldalioApiClient api, int clientId, AddClientDepositRequest request)
        => Refuse(await api.RecordDepositAsync(clientId, new RecordDepositRequest
        {
            Amount = request.Amount,
            ReceivedOn = request.ReceivedOn,
            HowItArrived = request.HowItArrived,
            BankReference = request.BankReference,
            ReceivedFromName = request.ReceivedFromName,
        }));

    /// <summary>A refund or the decision at exit, on <paramref name="deposit"/>; gives back the deposit acted on.</summary>
    public static async Task<ClientDepositDto> AdministerClientDepositAsync(this IRaldalioApiClient api, int clientId,
        ClientDepositDto deposit, AdministerDepositRequest request)
    {
        Refuse(request.Action == DepositAction.Exit
            ? await api.RecordDepositExitDecisionAsync(clientId, new() { Outcome = request.Outcome, Reason = request.Reason })
            : await api.RefundDepositAsync(clientId, new()
            {
                Amount = request.Amount,
                RefundedOn = request.On,
                PaidToAccount = request.Payee,
                Reason = request.Reason,
            }));
        return deposit;
    }

    private static void Refuse(string? refusal)
    {
        if (refusal is not null) throw new ApiException(refusal, isRefusal: true);
    }
}
