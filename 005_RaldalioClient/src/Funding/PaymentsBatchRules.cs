using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>
/// The decisions the Payments queue takes on its own, so a test can settle
/// them without mounting a component.
/// </summary>
public static class PaymentsBatchRules
{
    /// <summary>
    /// What a batch is called, from the step and how many ticked claims it would move.
    /// </summary>
    /// <param name="act">The step.</param>
    /// <param name="claims">How many ticked claims it would move.</param>
    /// <returns>The bar's title.</returns>
    public static string StatusTitle(QueueBatchAct act, int claims)
    {
        string count = claims == 1 ? "1 claim" : $"{claims:N0} claims";
        return act switch
        {
            QueueBatchAct.Confirm => $"Confirm {count}",
            QueueBatchAct.TakeBack => $"Take back {count}",
            _ => $"Release {count}",
        };
    }

    /// <summary>
    /// Whether this row takes a tick at all.
    /// </summary>
    /// <remarks>
    /// A claim in the review state whose review is still outstanding takes no tick,
    /// because the review is answered on the claim itself.
    /// </remarks>
    /// <param name="row">The row.</param>
    /// <returns>True when it belongs in a confirmed selection.</returns>
    public static bool CanTick(FundingClaimRowDto row)
    {
        // Only these five states can take a tick. Any other state is never ticked.
        PaymentQueueState state = row.Payment.State;
        bool moving = state is PaymentQueueState.Queued
            or PaymentQueueState.NeedsReview or PaymentQueueState.Confirmed
            or PaymentQueueState.OnHold or PaymentQueueState.Denied;

        // NeedsReview is in the moving list but is excluded again when its review is still
        // outstanding. A NeedsReview claim whose review has been answered can still be ticked.
        return moving && !(state == PaymentQueueState.NeedsReview
            && row.ReviewStatus == ClaimReviewStatus.NeedsReview);
    }

    /// <summary>
    /// The ids a confirm or a take back moves, with each one's other half.
    /// </summary>
    /// <remarks>
    /// A newly ticked id brings its other half with it when that half is in the list,
    /// and an id that has been unticked takes its other half out with it.
    /// </remarks>
    /// <param name="before">What was ticked when they were asked.</param>
    /// <param name="after">What is ticked now.</param>
    /// <param name="partnerOf">An id's other half, or null.</param>
    /// <param name="exists">Whether an id is in the list, so a half on someone else's filter is not carried.</param>
    /// <returns>What the action acts on, kept in the order it was ticked.</returns>
    public static List<int> WithPairs(
        IReadOnlyCollection<int> before, IReadOnlyCollection<int> after,
        Func<int, int?> partnerOf, Func<int, bool> exists)
    {
        // Starting from after keeps the order in which claims were ticked. Added halves go on the
        // end.
        var ids = after.ToList();

        foreach (int id in after.Except(before))
        {
            // A partner that has already been ticked, or one that is not in the list, is not
            // added. This keeps ids free of duplicates and of halves from other filters.
            if (partnerOf(id) is int partner && !ids.Contains(partner) && exists(partner))
            {
                ids.Add(partner);
            }
        }

        // This runs after the additions. If an id is unticked, its half is removed even when that
        // half was just added or was ticked on its own.
        foreach (int id in before.Except(after))
        {
            if (partnerOf(id) is int partner)
            {
                // Remove takes out only the first occurrence and does nothing when the partner is
                // absent.
                ids.Remove(partner);
            }
        }

        return ids;
    }

    /// <summary>
    /// A selection cut into the pieces <c>confirm-claims</c> will take.
    /// </summary>
    /// <remarks>
    /// A claim and its other half are kept in the same batch when both are in the selection.
    /// </remarks>
    /// <param name="ids">What to send.</param>
    /// <param name="partnerOf">An id's other half, or null.</param>
    /// <param name="size">The most taken at once.</param>
    /// <returns>The batches, each a claim and its IRD half where it has one.</returns>
    public static List<int[]> ConfirmBatches(IReadOnlyList<int> ids, Func<int, int?> partnerOf, int size = 25)
    {
        // Ids can arrive twice, so dedupe here rather than trust every caller.
        var wanted = ids.ToHashSet();
        // This set tracks what has been placed in a batch. It is separate from wanted, which
        // records what was asked for, so a half is sent only when it was ticked.
        var sent = new HashSet<int>();
        var batches = new List<int[]>();
        var batch = new List<int>();

        foreach (int id in ids)
        {
            // A half that is ticked gets asked for on its own row, so do not send it twice.
            if (!sent.Add(id))
            {
                continue;
            }

            var group = new List<int> { id };
            // The partner is marked as sent here, so when its own row comes up later in the list,
            // the skip above passes over it. This keeps both halves in one group, ahead of any
            // later ids.
            if (partnerOf(id) is int partner && wanted.Contains(partner) && sent.Add(partner))
            {
                group.Add(partner);
            }

            // The check on a non-empty batch lets a claim and its half go together even when the
            // pair alone is larger than size, so a batch never comes out empty. With size 25 and
            // 24 ids already in the batch, a pair of 2 closes that batch and starts the next one.
            if (batch.Count > 0 && batch.Count + group.Count > size)
            {
                batches.Add(batch.ToArray());
                batch = [];
            }

            batch.AddRange(group);
        }

        // The final batch is flushed here. When ids is empty, the result is an empty list and no
        // call is made.
        if (batch.Count > 0)
        {
            batches.Add(batch.ToArray());
        }

        return batches;
    }

    /// <summary>
    /// Confirms or takes back, cutting a selection down past 25 and naming which ones did not go (sdt128).
    /// </summary>
    /// <remarks>
    /// The whole selection is sent first. Only when it comes back with the
    /// <c>CONFIRM_BATCH_LIMIT</c> error code is it sent again in batches of 25.
    /// </remarks>
    /// <param name="rows">The ticked rows.</param>
    /// <param name="confirm">True to confirm, false to take back.</param>
    /// <param name="send">Sends one selection, everything ticked or one batch.</param>
    public static async Task SendConfirmAsync(
        IReadOnlyList<FundingClaimRowDto> rows, bool confirm, Func<ConfirmClaimsRequest, Task> send)
    {
        // Duplicates are removed before the first call, so the totals in any message count each
        // claim once.
        int[] ids = [.. rows.Select(r => r.Id).Distinct()];

        try
        {
            await send(new ConfirmClaimsRequest { ClaimIds = ids, Confirm = confirm });
        }
        catch (ApiException ex) when (ex.ErrorCode == "CONFIRM_BATCH_LIMIT")
        {
            // TryAdd keeps the first row seen for an id. A row that appears twice cannot throw,
            // and it cannot replace the partner recorded first.
            var partners = new Dictionary<int, int?>();
            foreach (FundingClaimRowDto row in rows)
            {
                partners.TryAdd(row.Id, row.PairClaimId);
            }

            // A failure before any batch has gone is thrown as it is.
            int done = 0;
            // partners.GetValueOrDefault returns null for an id with no recorded row, which
            // ConfirmBatches treats as having no half.
            foreach (int[] batch in ConfirmBatches(ids, id => partners.GetValueOrDefault(id), 25))
            {
                try
                {
                    await send(new ConfirmClaimsRequest { ClaimIds = batch, Confirm = confirm });
                }
                catch (Exception callFailed) when (done > 0)
                {
                    // Once some batches have gone, say how far it got.
                    throw new PartialBatchException(
                        done,
                        ids.Length,
                        PartlySent(confirm, done, ids.Length, callFailed),
                        callFailed);
                }

                // Each batch may hold a claim and its half, so done grows by the batch length
                // rather than by one. ids.Length is the total, so done never passes it.
                done += batch.Length;
            }
        }
    }

    /// <summary>
    /// What is said when a run of more than one call stopped part way through.
    /// </summary>
    /// <param name="confirm">True when it was confirming.</param>
    /// <param name="done">How many went before the one that stopped.</param>
    /// <param name="total">How many were being confirmed.</param>
    /// <param name="why">What stopped it.</param>
    /// <returns>What the user is told. It is a sentence, not the raw reason.</returns>
    public static string PartlySent(bool confirm, int done, int total, Exception why)
    {
        // left counts what was not confirmed. For example, done 25 out of a total of 60 gives 35
        // left.
        int left = total - done;
        // The sentence changes with singular or plural. For example, done 1 reads "1 of the 60
        // claims was confirmed".
        string those = done == 1 ? "it as it is" : "those as they are";

        string line = confirm
            ? $"{done} of the {total} claims {(done == 1 ? "was" : "were")} confirmed. Confirming again leaves {those}."
            : $"{done} of the {total} confirmations {(done == 1 ? "was" : "were")} taken back. Taking them back again leaves {those}.";

        string act = confirm ? "confirmed" : "taken back";

        // When the failed call may still have gone through, the user is told to check the queue
        // before retrying rather than told the rest were not done.
        if (why.MayHaveLanded())
        {
            string the = left == 1 ? "The other one" : $"The other {left}";
            string it = left == 1 ? "it" : "them";
            string retry = confirm ? $"confirming {it} again" : $"taking {it} back again";

            return $"{line} {the} may not have been {act}: " +
                $"{why.ToClause()} Look at the queue{why.LookWhen()} before {retry}.";
        }

        string were = left == 1 ? "The other one was" : $"The other {left} were";
        return $"{line} {were} not {act}: {why.ToClause()}";
    }

    /// <summary>
    /// Releases a run of claims one call at a time, and says how far it got if
    /// one of those calls fails (sdt116).
    /// </summary>
    /// <remarks>
    /// When a claim's other half is ticked as well, whichever is met first is released
    /// and the other is counted with it rather than released again.
    /// </remarks>
    /// <param name="rows">The ticked rows.</param>
    /// <param name="release">Releases one claim by id.</param>
    public static async Task SendReleaseAsync(IReadOnlyList<FundingClaimRowDto> rows, Func<int, Task> release)
    {
        var listed = rows.Select(r => r.Id).ToHashSet();

        // What has already been through the release, with each one's other half, so
        // a claim that is listed as its own row is not done again as somebody else's
        // half.
        var sent = new HashSet<int>();

        int done = 0;

        foreach (FundingClaimRowDto row in rows)
        {
            if (!sent.Add(row.Id))
            {
                continue;
            }

            // What the loop is moving: this claim, and its half when the half is
            // listed as well.
            int claims = row.PairClaimId is int half && sent.Add(half) && listed.Contains(half)
                ? 2
                : 1;

            try
            {
                await release(row.Id);
            }
            catch (Exception failed) when (done > 0)
            {
                throw new PartialBatchException(
                    done,
                    listed.Count,
                    PartlySent(QueueBatchAct.Release, done, listed.Count, failed),
                    failed);
            }

            // done rises only after release returns, so it counts claims that went before the
            // failing call. That is the number PartlySent needs.
            done += claims;
        }
    }

    /// <summary>
    /// What is said when a release stopped part way, in the queue's own terms
    /// (sdt116).
    /// </summary>
    /// <remarks>
    /// A confirmation or a take back is worded by the other overload; a release has
    /// wording of its own.
    /// </remarks>
    /// <returns>What the caretaker is told.</returns>
    public static string PartlySent(QueueBatchAct act, int done, int total, Exception why)
    {
        // Confirm and TakeBack reuse the bool overload. Only Release gets its own wording, which
        // says that a retry takes only what is still on hold.
        if (act != QueueBatchAct.Release)
        {
            return PartlySent(act == QueueBatchAct.Confirm, done, total, why);
        }

        int left = total - done;
        string line = $"{done} of the {total} claims {(done == 1 ? "was" : "were")} released into the queue. " +
                      $"Releasing again takes only what is still on hold.";
        if (why.MayHaveLanded())
        {
            string the = left == 1 ? "The other one" : $"The other {left}";
            string it = left == 1 ? "it" : "them";
            return $"{line} {the} may not have been released: " +
                   $"{why.ToClause()} Look at the queue{why.LookWhen()} before releasing {it} again.";
        }

        string were = left == 1 ? "The other one was" : $"The other {left} were";
        return $"{line} {were} not released: {why.ToClause()}";
    }

    /// <summary>
    /// What a mass action acts on, out of the claims ticked (sdt114).
    /// </summary>
    public static List<FundingClaimRowDto> RowsFor(QueueBatchAct act, IEnumerable<FundingClaimRowDto> ticked)
    {
        // Each act keeps only the ticked rows in the single state it can move, with Confirm
        // decided by Confirmable. Every other row is left out.
        return act switch
        {
            QueueBatchAct.Confirm => [.. ticked.Where(r => r.Payment.Confirmable)],
            QueueBatchAct.TakeBack => [.. ticked.Where(r => r.Payment.State == PaymentQueueState.Confirmed)],
            _ => [.. ticked.Where(r => r.Payment.State == PaymentQueueState.OnHold)],
        };
    }

    /// <summary>
    /// How many of the claims can be ticked to confirm, or null when none can (sdt114).
    /// </summary>
    public static string? NothingTicked(int confirmable, int total)
    {
        // The text is returned only when at least one claim is confirmable. Zero gives null, so no
        // note is shown.
        return confirmable != 0
            ? $"{confirmable} of {total} can be ticked to confirm. To hold or deny, use a row's menu."
            : null;
    }

    /// <summary>
    /// What the ticked set holds, one status at a time, so it is clear what would move and what
    /// would be left behind (sdt114).
    /// </summary>
    /// <returns>Null when every ticked claim is in the one state.</returns>
    public static string? TickedNote(IReadOnlyList<FundingClaimRowDto> ticked)
    {
        if (ticked.Count == 0)
        {
            return null;
        }

        int confirm = RowsFor(QueueBatchAct.Confirm, ticked).Count;
        int takeBack = RowsFor(QueueBatchAct.TakeBack, ticked).Count;
        int release = RowsFor(QueueBatchAct.Release, ticked).Count;
        // other is what none of the three acts would move. Because CanTick admits only these
        // states, what remains is described as waiting on a review.
        int other = ticked.Count - confirm - takeBack - release;

        // No note is needed when exactly one act applies and nothing is left over.
        if ((confirm > 0 ? 1 : 0) + (takeBack > 0 ? 1 : 0) + (release > 0 ? 1 : 0) == 1 && other == 0)
        {
            return null;
        }

        var parts = new List<string>();
        if (confirm > 0)
        {
            parts.Add($"{confirm} to confirm");
        }

        if (takeBack > 0)
        {
            parts.Add($"{takeBack} to take back");
        }

        if (release > 0)
        {
            parts.Add($"{release} to release");
        }

        if (other > 0)
        {
            parts.Add($"{other} waiting on a review");
        }

        return $"{ticked.Count} ticked: {string.Join(", ", parts)}. " +
               (other > 0
                   ? "A review is answered on the claim itself, so no batch moves those."
                   : "Each act takes the claims in the one status it can move.");
    }

    /// <summary>
    /// The rows a claim could be combined with, on the same contract and the same client (sdt124).
    /// </summary>
    /// <remarks>
    /// <see cref="ApplyTargets" /> and <see cref="CreditOffsets" /> refine this list rather than
    /// repeat the matching.
    /// </remarks>
    /// <param name="credit">The credit.</param>
    /// <param name="rows">The claims in the queue.</param>
    /// <returns>The candidates.</returns>
    public static List<FundingClaimRowDto> CreditCandidates(FundingClaimRowDto credit, IEnumerable<FundingClaimRowDto> rows)
    {
        // A candidate is a positive, non-credit, non-IRD claim in a state that can carry a credit,
        // on the credit's own contractor and client. The credit itself is excluded.
        return
        [
            .. rows.Where(r => r.Id != credit.Id
                && !r.IrdClaim
                && !r.IsCredit
                && r.Amount > 0
                && CreditApplyRules.CanCarry(r.Payment.State)
                && SameContractorAndClient(credit, r)),
        ];
    }

    /// <summary>
    /// The claims this credit can be offered to, so the picker only lists those (sdt124).
    /// </summary>
    /// <remarks>
    /// A candidate the credit rules would refuse is not offered.
    /// </remarks>
    /// <param name="credit">The credit.</param>
    /// <param name="rows">The claims in the queue.</param>
    /// <returns>What it can be offered to.</returns>
    public static List<FundingClaimRowDto> ApplyTargets(FundingClaimRowDto credit, IEnumerable<FundingClaimRowDto> rows)
    {
        return
        [
            .. CreditCandidates(credit, rows).Where(r =>
                CreditApplyRules.Refusal(Side(credit), Side(r), r.CreditsApplied) is null),
        ];
    }

    /// <summary>
    /// What a row is, in the terms <see cref="CreditApplyRules" /> reasons in.
    /// </summary>
    /// <param name="r">The row.</param>
    /// <returns>The same fields, without carrying the whole record.</returns>
    public static CreditApplySide Side(FundingClaimRowDto r) => new(
        r.Id,
        r.ServiceClientId,
        r.ContractorId,
        r.Amount,
        r.Payment.State,
        r.IrdClaim,
        r.AppliedToClaimId);

    /// <summary>
    /// The claims a credit could be taken off, so taking a credit off asks for a choice (sdt130).
    /// </summary>
    /// <remarks>
    /// A candidate is listed when what is left on it after the credits already applied
    /// covers the whole of this credit.
    /// </remarks>
    /// <param name="credit">The credit.</param>
    /// <param name="rows">The claims in the queue.</param>
    /// <returns>What it can come off.</returns>
    public static List<FundingClaimRowDto> CreditOffsets(FundingClaimRowDto credit, IEnumerable<FundingClaimRowDto> rows)
    {
        // The credit is taken as a magnitude, so its sign does not matter. For example, -40.00 has
        // to fit within a claim that has at least 40.00 left after the credits already applied.
        decimal back = Math.Abs(credit.Amount);

        return [.. CreditCandidates(credit, rows).Where(r => Math.Abs(r.Amount) - r.CreditsApplied >= back)];
    }

    /// <summary>
    /// Whether the candidates for a credit add up to at least the credit (sdt130).
    /// </summary>
    /// <param name="credit">The credit.</param>
    /// <param name="rows">The claims in the queue.</param>
    /// <returns>Whether it can be taken off without asking.</returns>
    public static bool CreditIsCoverable(FundingClaimRowDto credit, IEnumerable<FundingClaimRowDto> rows)
        => CreditCandidates(credit, rows).Sum(r => Math.Abs(r.Amount)) >= Math.Abs(credit.Amount);

    /// <summary>
    /// Whether two rows are on the same contract and the same client (sdt124).
    /// </summary>
    /// <remarks>
    /// A credit with no contractor matches nothing.
    /// </remarks>
    /// <param name="credit">The credit.</param>
    /// <param name="claim">The claim.</param>
    /// <returns>True when a credit could be combined with it.</returns>
    private static bool SameContractorAndClient(FundingClaimRowDto credit, FundingClaimRowDto claim)
        => credit.ServiceClientId == claim.ServiceClientId
           && credit.ContractorId is int a
           && claim.ContractorId == a;

    /// <summary>
    /// What the two-step asks, and which flags it raises (sdt114).
    /// </summary>
    /// <param name="act">The step.</param>
    /// <param name="acting">What it will act on.</param>
    /// <param name="ticked">What else is ticked and is being left out.</param>
    public static QueueAsk Ask(QueueBatchAct act, IReadOnlyList<FundingClaimRowDto> acting,
                               IReadOnlyList<FundingClaimRowDto> ticked)
    {
        bool one = acting.Count == 1;
        // An empty acting list falls back to a generic name, so acting[0] is read only when at
        // least one claim exists.
        string named = acting.Count > 0 ? ClaimRules.Name(acting[0].ReferenceShown, acting[0].Id) : "this claim";
        string money = FundingText.Cents(acting.Sum(r => r.Amount)) + " including GST";
        var flags = new List<QueueFlag>();

        // What else is ticked and will be left out of this action, flagged rather than quietly
        // dropped, so nobody wonders where the rest went.
        var left = ticked
            .Where(t => acting.All(a => a.Id != t.Id))
            .Where(t => act != QueueBatchAct.Confirm || t.Payment.State != PaymentQueueState.OnHold)
            .ToList();
        foreach (var ((number, why), group) in Skipped(act, left))
        {
            bool plural = group.Count != 1;
            string text = $"{group.Count} other ticked {(plural ? "claims are" : "claim is")} {number}, so {(plural ? "they are" : "it is")} left out";

            flags.Add(new QueueFlag(text, group, text, why));
        }

        switch (act)
        {
            case QueueBatchAct.TakeBack:
                return new QueueAsk(
                    one ? $"Take the confirmation back on {named}?" : $"Take the confirmation back on {acting.Count} claims?",
                    money + " comes off the open direct credit and " +
                    (one ? "the claim returns" : "the claims return") +
                    " to the queue to be confirmed again. If the bank file has already been made, " +
                    "make it again before the direct credit is run." +
                    CreditsTakenBack(acting, one),
                    flags,
                    one ? "Take it back" : $"Take back these {acting.Count}",
                    (one ? "It stays" : "They stay") + " in the queue until somebody confirms " + (one ? "it" : "them") + " again.");

            case QueueBatchAct.Release:
                string title = one ? $"Release {named} into the queue?" : $"Release {acting.Count} claims into the queue?";
                string body = $"{(one ? "It goes" : "They go")} back to the stage {(one ? "it was" : "they were")} held at and {(one ? "is" : "are")} " +
                              $"in line to be confirmed — {money}. What {(one ? "it was" : "they were")} waiting on stays on the record.";
                return new QueueAsk(title, body, flags,
                    one ? "Release it" : $"Release these {acting.Count}",
                    "Back in the queue, at the stage " + (one ? "it was" : "they were") + " held at.");

            default:
                // Every reason a payment is being asked to look, with the claims showing each one. A claim can
                // carry more than one, so the lines below can add up to more than the claims in the batch.
                List<(string What, List<int> Ids)> checks = CheckKinds(acting);

                List<int> looked = [.. checks.SelectMany(k => k.Ids).Distinct()];
                // A summary flag is added only when more than one claim carries checks of more
                // than one kind. Otherwise the lines below already show the whole picture.
                if (looked.Count > 1 && checks.Count > 1)
                {
                    string text = $"{looked.Count} of these have checks on them";
                    flags.Add(new QueueFlag(text, looked, text,
                        "A check asks you to look before paying, and none of them stops a payment. " +
                        "A claim can have more than one, so the lines below can add up to more than this."));
                }

                foreach ((string what, List<int> ids) in checks)
                {
                    // A single claim is named by its reference. Several claims are shown as a
                    // count.
                    string at = ids.Count == 1 ? ClaimRules.Name(acting.First(r => r.Id == ids[0]).ReferenceShown, ids[0]) : $"{ids.Count} claims";
                    string text = $"{what} · {at}";

                    flags.Add(new QueueFlag(text, ids, text, QueueCheckRules.Means(what)));
                }

                string to = one
                    ? $"{money} to {PaidTo(acting[0])}, for {acting[0].ClientName}. It joins the open direct credit, " +
                      "and nothing leaves the bank until that direct credit is run."
                    : $"{money} to {acting.Select(PaidTo).Distinct().Count()} " +
                      $"{(acting.Select(PaidTo).Distinct().Count() == 1 ? "person or business" : "people and businesses")}. " +
                      "They join the open direct credit, and nothing leaves the bank until that direct credit is run." +
                      (acting.Count(r => r.IrdClaim) switch
                      {
                          0 => string.Empty,
                          1 => " 1 of them is the IRD half of another claim on this list, and it moves with it.",
                          int n => $" {n} of them are the IRD half of other claims on this list, and they move with them.",
                      });

                return new QueueAsk(
                    one ? $"Confirm {named} for payment?" : $"Confirm {acting.Count} claims for payment?",
                    to + CreditsConfirmed(acting, one),
                    flags,
                    one ? "Confirm this claim" : $"Confirm these {acting.Count} claims",
                    one ? "You can take the confirmation back until the direct credit runs." : "Each one can be taken back until the direct credit runs.");
        }
    }

    /// <summary>
    /// The credit these claims carry, said on the dialog so the caretaker sees it land rather than
    /// finding it changed after (sdt130).
    /// </summary>
    /// <param name="acting">What will be confirmed.</param>
    /// <param name="one">Whether the title is singular.</param>
    /// <returns>Empty when there are no credits to name.</returns>
    public static string CreditsConfirmed(IReadOnlyList<FundingClaimRowDto> acting, bool one)
    {
        int count = acting.Sum(r => r.CreditsAppliedCount);
        if (count == 0)
        {
            return string.Empty;
        }

        decimal credited = acting.Sum(r => r.CreditsApplied);
        // The amount paid is the total of the acting claims minus the credits applied. For
        // example, 500.00 with a 40.00 credit pays 460.00.
        string left = FundingText.Cents(acting.Sum(r => r.Amount) - credited);
        string off = count == 1 ? $"A {FundingText.Cents(credited)} credit" : $"{FundingText.Cents(credited)} in {count} credits";

        return $" {off} applied to {(one ? "it" : "them")} {(count == 1 ? "comes" : "come")} off, " +
               $"so {(one ? "it pays" : "they pay")} {left}. {(count == 1 ? "The credit is" : "The credits are")} confirmed with {(one ? "it" : "them")}.";
    }

    /// <summary>
    /// What is said about a take back of confirmed claims which carry credits (sdt130).
    /// </summary>
    /// <param name="acting">What will be taken back.</param>
    /// <param name="one">Whether the title is singular.</param>
    /// <returns>Empty when there are no credits to name.</returns>
    public static string CreditsTakenBack(IReadOnlyList<FundingClaimRowDto> acting, bool one)
    {
        int count = acting.Sum(r => r.CreditsAppliedCount);
        if (count == 0)
        {
            return string.Empty;
        }

        return $" {(count == 1 ? "The credit" : $"The {count} credits")} applied to " +
               $"{(one ? "it" : "them")} {(count == 1 ? "comes" : "come")} back too, and {(count == 1 ? "stays" : "stay")} applied.";
    }

    /// <summary>
    /// The distinct checks on a set of claims, earliest stage first, with the claims showing each one (sdt114).
    /// </summary>
    public static List<(string What, List<int> Ids)> CheckKinds(IReadOnlyList<FundingClaimRowDto> acting)
    {
        var byKind = new Dictionary<string, List<int>>();

        foreach (FundingClaimRowDto row in acting)
        {
            foreach (QueueCheck check in row.Payment.Checks)
            {
                Note(check.What, row.Id);
            }

            // A claim with no documents is flagged, unless it is an IRD half, a credit or paid by
            // that direct credit route.
            if (row.Payment.DocumentCount == 0 && !row.IrdClaim && !row.IsCredit && row.Payment.Route != DirectCreditRoute.InternationalTransfer)
            {
                Note("Nothing attached", row.Id);
            }
        }

        // Kinds are ordered by their position in LeadOrder. A kind not in that list sorts last.
        return [.. byKind.OrderBy(k => Lead(k.Key)).Select(k => (k.Key, k.Value))];

        void Note(string what, int id)
        {
            if (!byKind.TryGetValue(what, out List<int>? ids))
            {
                byKind[what] = ids = [];
            }

            // A claim that carries the same check twice appears under that kind only once.
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }
        }
    }

    /// <summary>Why each claim in a set cannot be acted on with the set, grouped so one flag covers them (sdt114).</summary>
    private static List<((string Number, string Why) Why, List<int> Ids)> Skipped(
        QueueBatchAct act, IEnumerable<FundingClaimRowDto> rows)
    {
        return
        [
            .. rows
                .GroupBy(r => act switch
                {
                    QueueBatchAct.TakeBack =>
                        (0, "not confirmed", "Take back only moves a confirmed claim, taking it off the open direct credit."),
                    QueueBatchAct.Release =>
                        (0, "not on hold", "Release only moves a claim that is on hold."),
                    _ => r.Payment.State switch
                    {
                        PaymentQueueState.NeedsReview =>
                            (1, "waiting on a review", "A review is cleared on the claim itself or on Funding › Review, and the claim can be confirmed after that."),
                        PaymentQueueState.Confirmed =>
                            (0, "already confirmed", "A confirmed claim is already on the open direct credit, so there is nothing more to confirm."),
                        _ =>
                            (2, "not ready to confirm", "Its status does not let it be confirmed yet. Open the claim to see what it is waiting on."),
                    },
                })
                .OrderBy(g => g.Key.Item1)
                .Select(g => ((g.Key.Item2, g.Key.Item3), g.Select(r => r.Id).ToList())),
        ];
    }

    /// <summary>Where a reason sits in the earliest-failing order, for sorting it into (sdt114).</summary>
    private static int Lead(string what)
    {
        for (int i = 0; i < QueueCheckRules.LeadOrder.Count; i++)
        {
            if (QueueCheckRules.LeadOrder[i] == what)
            {
                return i;
            }
        }

        // int.MaxValue puts unknown kinds after every kind that is listed.
        return int.MaxValue;
    }

    /// <summary>Who a claim will be paid, with the IRD half marked, for a confirmation prompt (sdt114).</summary>
    private static string PaidTo(FundingClaimRowDto row)
        => (row.IrdClaim ? "IRD — " : string.Empty) + (row.PayeeName ?? "nobody recorded to be paid");
}
