using Raldalio.Core.Enums;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Funding;

public sealed record PaymentRefusal(string Code, string Words);

/// <summary>
/// The slice of a claim that decides what may be saved about it: its id, its
/// paid-together slot, and its claimed amount. <see cref="PaymentGuards.ClaimSetHash"/>
/// fingerprints them, so a bank file made off an earlier arrangement is
/// refused once any of them changes.
/// </summary>
public readonly record struct ClaimSetMember(
    int ClaimId,
    int? PaymentInformationId,
    decimal Amount)
{
    /// <summary>
    /// The amount arrives as a double and is rounded to cents, half away from zero, before hashing,
    /// so 10.005 becomes 10.01 and tiny float noise does not change the fingerprint.
    /// </summary>
    public static ClaimSetMember Of(int claimId, int? paymentInformationId, double amount) =>
        new(claimId, paymentInformationId,
            Math.Round((decimal)amount, 2, MidpointRounding.AwayFromZero));
}

/// <summary>
/// The final checks before a bank file is run: a bank file is one instruction
/// to pay each of its claims once.
/// </summary>
public static class PaymentGuards
{
    public const string ClaimPaidCode = "CLAIM_PAID";

    public const string ClaimPaid =
        "This claim has been paid. A correction to a paid claim is a credit against it.";

    public const string ReleasePaid = "This claim has been paid, so it is not released.";

    /// <summary>Confirmation and release act on at most this many claims at
    /// a time.</summary>
    public const int ConfirmBatchLimit = 25;
    public const string ConfirmBatchLimitCode = "CONFIRM_BATCH_LIMIT";
    public static readonly string ConfirmBatchLimitRefusal =
        $"Confirm or take back at most {ConfirmBatchLimit} claims at a time.";

    /// <summary>
    /// A file that may have been read by the bank is preserved, not replaced.
    /// </summary>
    public const string FileMayBeAtBankCode = "FILE_MAY_BE_AT_BANK";

    public const string FileMayBeAtBank =
        "This file may already be at the bank. Run it, or cancel the file first.";

    /// <summary>
    /// A cancel needs a file that was made.
    /// </summary>
    public const string NothingToCancelCode = "NOTHING_TO_CANCEL";

    public const string NothingToCancel =
        "Its bank file has not been made, so there is nothing to cancel.";

    /// <summary>
    /// A cancel needs confirmation that the file was not uploaded to the bank.
    /// </summary>
    public const string CancelNeedsNotUploadedCode = "CANCEL_NEEDS_NOT_UPLOADED";

    public const string CancelNeedsNotUploaded =
        "Confirm that the file was not uploaded to the bank before it is cancelled.";

    /// <summary>
    /// A direct credit is run only once its file is made.
    /// </summary>
    public const string RunNeedsFileCode = "RUN_NEEDS_FILE";

    public const string RunNeedsFile =
        "Make the bank file first. A direct credit is run only once its file is made.";

    /// <summary>
    /// The request carried no claim-set fingerprint, so the file cannot be
    /// checked before it is run.
    /// </summary>
    public const string RunNeedsUpdateCode = "RUN_NEEDS_UPDATE";

    public const string RunNeedsUpdate =
        "This version of Raldalio cannot check the file before running it. Update Raldalio, then run it.";

    public const string RunChangedCode = "RUN_CHANGED";

    public const string RunChanged =
        "This direct credit has changed since you opened it, so it was not run. Open it again and check its file before you run it.";

    /// <summary>
    /// A claim on the file has been paid since the file was made; running it
    /// would pay it again.
    /// </summary>
    public const string RunAlreadyPaidCode = "RUN_ALREADY_PAID";

    /// <summary>A refusal about named claims names at most this many, then
    /// "and N more".</summary>
    private const int ClaimsNamed = 5;

    /// <summary>Every claim on the direct credit is already paid, so a bank
    /// file has nothing to pay.</summary>
    public const string NothingUnpaidCode = "FILE_NOTHING_UNPAID";

    public const string NothingUnpaid =
        "Every claim on this direct credit is already paid, so there is nothing for a bank file to pay. Confirmed claims join it with Update from the queue.";

    /// <summary>
    /// Whether the record's own file is the kept file: same name, and made
    /// within two seconds of it.
    /// </summary>
    public static bool IsTheFileMade(
        string? recordFileName, DateTime? recordFileMadeOn,
        string? keptFileName, DateTime keptMadeOn) =>
        recordFileName is not null
        && recordFileMadeOn is { } made
        && string.Equals(recordFileName, keptFileName, StringComparison.Ordinal)
        && Math.Abs((made - keptMadeOn).TotalSeconds) <= 2;

    /// <summary>Whether a claim has been paid: its status says so, or it
    /// carries a paid date.</summary>
    public static bool IsPaid(ServiceClaimStatus status, DateTime datePaid) =>
        status == ServiceClaimStatus.Paid || datePaid > DateTime.MinValue;

    /// <summary>
    /// Run is admitted only when every gate holds:
    /// <list type="number">
    /// <item>the file was made;</item>
    /// <item>the request carries the claim-set fingerprint it was shown;</item>
    /// <item>the file name and the fingerprint still match the direct credit's
    /// own;</item>
    /// <item>when known, the fingerprint the file was made from is still the
    /// current one;</item>
    /// <item>and no claim on it has been paid.</item>
    /// </list>
    /// </summary>
    public static PaymentRefusal? RunRefusal(
        DirectCreditStatus status, string? fileName, string? claimSetHash,
        string? sentFileName, string? sentClaimSetHash,
        IReadOnlyList<int> paidClaimIds,
        string? madeClaimSetHash = null)
    {
        // The gates run in this order and the first failure is the only refusal returned, so a
        // file not yet made reports that before any fingerprint problem.
        if (status != DirectCreditStatus.FileMade)
            return new PaymentRefusal(RunNeedsFileCode, RunNeedsFile);
        // An empty fingerprint is treated like a missing one, since it cannot be compared.
        if (string.IsNullOrEmpty(sentClaimSetHash))
            return new PaymentRefusal(RunNeedsUpdateCode, RunNeedsUpdate);
        // The name and fingerprint the user was shown must both still match, ordinally; either
        // differing means the record moved after it was opened.
        if (!string.Equals(sentFileName, fileName, StringComparison.Ordinal)
            || !string.Equals(sentClaimSetHash, claimSetHash, StringComparison.Ordinal))
            return new PaymentRefusal(RunChangedCode, RunChanged);
        // Null when the caller had no record of the claims the file was made
        // from; then this gate is skipped.
        if (madeClaimSetHash is not null && !string.Equals(madeClaimSetHash, claimSetHash, StringComparison.Ordinal))
            return new PaymentRefusal(RunChangedSinceFileCode, RunChangedSinceFile);
        // Paid claims are checked last, so the refusal names them only when the file itself is
        // otherwise current.
        if (paidClaimIds.Count > 0)
            return new PaymentRefusal(RunAlreadyPaidCode, AlreadyPaid(paidClaimIds));
        return null;
    }

    /// <summary>
    /// Run, from the kept record of a file confirmed as uploaded to the bank.
    /// </summary>
    public static PaymentRefusal? RunAsMadeRefusal(
        DirectCreditStatus status, string? fileName, string? claimSetHash,
        string? sentFileName, string? sentClaimSetHash, bool uploaded,
        string? madeClaimSetHash)
    {
        // Run as made demands upload confirmation before any fingerprint check, so a file not
        // confirmed as at the bank is refused even when everything else matches.
        if (status != DirectCreditStatus.FileMade)
            return new PaymentRefusal(RunNeedsFileCode, RunNeedsFile);
        if (!uploaded)
            return new PaymentRefusal(RunAsMadeNeedsUploadedCode, RunAsMadeNeedsUploaded);
        if (string.IsNullOrEmpty(sentClaimSetHash))
            return new PaymentRefusal(RunNeedsUpdateCode, RunNeedsUpdate);
        if (!string.Equals(sentFileName, fileName, StringComparison.Ordinal)
            || !string.Equals(sentClaimSetHash, claimSetHash, StringComparison.Ordinal))
            return new PaymentRefusal(RunChangedCode, RunChanged);
        // A file whose claims were never recorded has nothing kept to run from.
        if (madeClaimSetHash is null)
            return new PaymentRefusal(RunAsMadeNothingKeptCode, RunAsMadeNothingKept);
        // Unlike Run, a missing made-from fingerprint is refused above rather than skipped, so
        // this comparison always has a value.
        if (!string.Equals(madeClaimSetHash, claimSetHash, StringComparison.Ordinal))
            return new PaymentRefusal(RunChangedSinceFileCode, RunChangedSinceFile);
        return null;
    }

    public const string RunAsMadeOffCode = "RUN_AS_MADE_OFF";

    public const string RunAsMadeOff =
        "Run as made is only used while a direct credit is run from the file that was made. Run it with Run.";

    public const string RunAsMadeAdministratorCode = "RUN_AS_MADE_ADMINISTRATOR";

    public const string RunAsMadeAdministrator =
        "Only an administrator can run a direct credit as made.";

    public const string RunAsMadeNeedsUploadedCode = "RUN_AS_MADE_NEEDS_UPLOADED";

    public const string RunAsMadeNeedsUploaded =
        "Confirm that this file was uploaded to the bank before it is run as made.";

    public const string RunAsMadeNothingKeptCode = "RUN_AS_MADE_NOTHING_KEPT";

    public const string RunAsMadeNothingKept =
        "Raldalio kept no record of the claims this file was made from, so it cannot be run as made.";

    public const string RunChangedSinceFileCode = "RUN_CHANGED_SINCE_FILE";

    public const string RunChangedSinceFile =
        "The claims on this direct credit have changed since its file was made, so it was not run. If the file was not uploaded to the bank, cancel it and make it again.";

    /// <summary>The note on a claim that was already paid when a direct credit
    /// was run as made.</summary>
    public static string PaidTwice(string reference) =>
        $"Paid twice: it was already paid when direct credit {reference} was run as made. Recover it or credit it.";

    /// <summary>The claims a run as made paid a second time; they stay on the
    /// direct credit for finance to recover or credit.</summary>
    public static string RunAsMadePaidTwice(IReadOnlyList<int> claimIds)
    {
        // Both wordings go through Named, so duplicates are dropped and the singular form is used
        // only for exactly one distinct claim.
        var (named, one) = Named(claimIds);
        return one
            ? $"Claim {named} was already paid when this direct credit was run as made, so it has been paid twice. It stays on this direct credit, and finance recovers it or credits it."
            : $"Claims {named} were already paid when this direct credit was run as made, so they have been paid twice. They stay on this direct credit, and finance recovers or credits each one.";
    }

    public static string RunAsMadeAudit(int paid, int paidTwice)
    {
        // A count of 0 uses the given word, so a run with 0 paid and 2 paid twice reads "No claim
        // paid, and 2 claims already paid elsewhere".
        static string Claims(int n, string none) => n switch
        {
            0 => none,
            1 => "1 claim",
            _ => n.ToString(CultureInfo.InvariantCulture) + " claims",
        };
        // Zero paid twice gives a fixed sentence that ignores the paid count.
        return paidTwice is 0
            ? "Direct credit run as made, confirmed as uploaded to the bank. Every claim on it is paid."
            : $"Direct credit run as made, confirmed as uploaded to the bank. {Claims(paid, "No claim")} paid, and {Claims(paidTwice, "No claim")} already paid elsewhere, so paid twice.";
    }

    public static string AlreadyPaid(IReadOnlyList<int> claimIds)
    {
        var (named, one) = Named(claimIds);
        return one
            ? $"Claim {named} on this direct credit is already paid, so it was not run. If its file was not uploaded to the bank, cancel the file and make it again, and the paid claim is left out of it."
            : $"Claims {named} on this direct credit are already paid, so it was not run. If its file was not uploaded to the bank, cancel the file and make it again, and the paid claims are left out of it.";
    }

    /// <summary>What was left out of the file because it was already paid.</summary>
    public static string PaidLeftOut(IReadOnlyList<int> claimIds)
    {
        var (named, one) = Named(claimIds);
        return one
            ? $"Claim {named} was already paid, so it came off this direct credit before its file was made."
            : $"Claims {named} were already paid, so they came off this direct credit before its file was made.";
    }

    /// <summary>The distinct claim ids in order, at most <see cref="ClaimsNamed"/>
    /// of them named, and whether there is exactly one claim.</summary>
    private static (string Named, bool One) Named(IReadOnlyList<int> claimIds)
    {
        // Ids are deduplicated and sorted, so [7, 3, 7] names "3 and 7".
        var ids = claimIds.Distinct().Order().ToList();
        var shown = ids.Take(ClaimsNamed).Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();
        // With 8 distinct ids, the first five are named and this is 3, giving "1, 2, 3, 4, 5 and 3
        // more".
        var more = ids.Count - shown.Count;
        // With more ids left over, the shown ones are joined only by commas, since "and N more"
        // ends the list.
        var named = more > 0
            ? string.Join(", ", shown) + $" and {more} more"
            : shown.Count == 1
                ? shown[0]
                : string.Join(", ", shown.Take(shown.Count - 1)) + " and " + shown[shown.Count - 1];
        return (named, ids.Count == 1);
    }

    /// <summary>A fingerprint of a direct credit's claim set — each claim's
    /// id, its paid-together slot, and its claimed amount. Status is not part
    /// of it: it decides admission separately. A claim named twice counts
    /// once. Version-prefixed so a new shape can never equal an old one.</summary>
    public static string ClaimSetHash(IEnumerable<ClaimSetMember> claims)
    {
        var sb = new StringBuilder();
        // Order by id and dedupe by id make the hash independent of input order; when an id
        // repeats, the first entry wins and later amounts or slots are ignored.
        foreach (var c in claims.DistinctBy(c => c.ClaimId).OrderBy(c => c.ClaimId))
            sb.Append(c.ClaimId.ToString(CultureInfo.InvariantCulture)).Append('|')
              .Append(c.PaymentInformationId?.ToString(CultureInfo.InvariantCulture) ?? "-")
              .Append('|')
              .Append(c.Amount.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
        // The result is lowercase hex, and the ordinal comparisons in the run guards depend on
        // that casing staying the same.
        return "v1:" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()))).ToLowerInvariant();
    }
}
