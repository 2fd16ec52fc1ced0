using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// What a bank account is for, and who may hold it.
/// </summary>
public static class PaymentTypeRules
{
    /// <summary>
    /// Reimbursement and default accounts, which pay the client back into their own account —
    /// they cannot be anyone else's.
    /// </summary>
    public static bool IsReimbursementLike(PaymentInformationType type) =>
        type is PaymentInformationType.ReimbursementAccount or PaymentInformationType.DefaultAccount;

    /// <summary>
    /// Why the account cannot be saved, given who its payee is. Null when it can.
    /// </summary>
    public static string? Refusal(PaymentInformationType type, bool payeeIsClient)
    {
        // Client payees and reimbursement-style accounts go together both ways, so at most one of
        // these two tests can refuse.
        if (payeeIsClient && !IsReimbursementLike(type))
            return "A payee who is the client can only be a reimbursement or default account.";
        if (!payeeIsClient && IsReimbursementLike(type))
            return "A reimbursement or default account pays the client back, so its payee must be the client.";
        return null;
    }

    /// <summary>
    /// Marked, on screen only, when the client is the payee: a reimbursement account pays the
    /// person their own account, so the name is redundant and the mark says so.
    /// </summary>
    public const string SelfMark = " (self)";

    /// <summary>
    /// <paramref name="name"/> with any added <see cref="SelfMark"/> taken off — what a
    /// bare input shows once the name was pulled from the self account, and what is stored.
    /// </summary>
    public static string? StoredName(string? name)
    {
        // The mark is removed repeatedly and case-insensitively, so "Ann (Self) (self)" becomes
        // "Ann"; a name left empty is stored as null.
        var trimmed = name?.Trim();
        while (trimmed != null && trimmed.EndsWith(SelfMark.Trim(), StringComparison.OrdinalIgnoreCase))
            trimmed = trimmed[..^SelfMark.Trim().Length].TrimEnd();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Whether choosing this type replaces a default account the payee already holds.
    /// </summary>
    public static bool WouldDemote(PaymentInformationType chosen, bool anotherDefaultHeld) =>
        chosen == PaymentInformationType.DefaultAccount && anotherDefaultHeld;

    /// <summary>The line that stands in for the block on a second default. </summary>
    public const string DemotionLine =
        "Replaces the current default account, which becomes a reimbursement account";

    /// <summary>
    /// Unknown types fall back to the enum name rather than throwing.
    /// </summary>
    public static string Label(PaymentInformationType type) => type switch
    {
        PaymentInformationType.ContractorAccount => "Contractor account",
        PaymentInformationType.ReimbursementAccount => "Reimbursement account",
        PaymentInformationType.DefaultAccount => "Default account",
        PaymentInformationType.ProviderAccount => "Provider account",
        _ => type.ToString()
    };
}
