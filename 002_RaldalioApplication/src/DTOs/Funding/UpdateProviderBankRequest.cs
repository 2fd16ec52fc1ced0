namespace Raldalio.Application.DTOs.Funding;

/// <summary>Changing the account is the one edit that asks for proof, and the
/// flag below is how the answer gets to the record — without it a change lands
/// on the company with the mark cleared but nothing recorded as having proved
/// it, which is exactly what the mark was meant to flag until someone saw proof.</summary>
public class UpdateProviderBankRequest
{
    public string BankAccountName { get; set; } = string.Empty;
    public string BankAccount { get; set; } = string.Empty;
    /// <summary>
    /// False saves the account without anyone recorded as having seen proof.
    /// </summary>
    public bool HasProof { get; set; }
}
