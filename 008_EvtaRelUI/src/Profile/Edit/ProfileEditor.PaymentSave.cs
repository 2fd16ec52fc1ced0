/*
 * Checks, builds and sends the payment arrangement form for a payee and its bank account.
 * SaveAsync runs Refusal and stops at its first message, then builds the request with Request and
 * creates or updates the arrangement, attaching pending files to the saved id. Refusal checks in
 * the order the screen is filled in, starting with the search. BankCheck and ShownPayeeName supply
 * the rows of a bank-details check, which BankCheck returns only for a new payee or changed
 * details.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// The payee and its account: who is paid, how much, and against which invoices.
    /// </summary>
    private sealed partial class PaymentFormScope
    {
        internal string? Refusal()
        {
            // Whatever refuses the save, the person is taken to it — and for a new payee that
            // is the search, not the bank details further down.
            if (lookup is not null && !lookup.Chosen)
            {
                lookup.Touch();   // light up what is missing
                if (!lookup.Choosing) return "Enter their IRD number, then use the record it finds or create one.";
                return "Pick what is being set up.";
            }
            // A number that matched a record is not enough; the save needs a resolved payee id.
            if (isNew && mode() == PayeeMode.Match && payeeId() is null) return "Use the record the number found.";
            if (!isBureau() && purpose.SelectedIndex < 0) return "Pick the funding purpose.";
            var kind = chosenType();
            // The type rules are told whether the payee is the service client itself.
            var typeProblem = PaymentTypeRules.Refusal(kind, payeeId() == editor._serviceClientId);
            if (typeProblem is not null) return typeProblem;
            // Details of a new party are checked only while a payee is being created.
            if (party is not null && creating()) { var fault = party.Refusal(route(), editor.HolderOf, lookup.Query); if (fault is not null) return fault; }

            if (accountName.Blank is null) return "Give the account a name.";
            if (account.Blank is null) return "Give the bank account number.";
            if (account.IsShort) return BankAccountRules.Problem(account.Value, 0);
            // The suffix is checked only for a new payee or a changed number, so an unchanged
            // stored account saves as it is.
            if (isNew || account.Value.Trim() != (record.BankAccount ?? string.Empty).Trim())
            {
                // The suffix is completed before the check, so a two-digit suffix can pass once
                // filled out.
                account.CompleteSuffix();
                if (!BankAccountRules.HasThreeDigitSuffix(account.Value))
                    return "The suffix is three digits. A two-digit suffix on a statement is the same account with a 0 in front — 01 is 001.";
            }
            // A blank rate is accepted here and becomes 0 in Request.
            if (rated() && rate.Blank is not null && !TryDecimal(rate.Value, out _)) return "A rate reads like 38.50.";
            // The percentage must be above zero, so "0" is refused as well as text that does not
            // parse.
            if (splitting() && !(TryDecimal(percentage.Value, out var pct) && pct > 0))
                return "The tax split needs a portion to IRD — a percentage of each invoice.";
            if (isContractor() && overLimit() && !(TryDecimal(reviewLimit.Value, out var lim) && lim > 0))
                return "A claim review limit needs an amount per period.";

            // A file item counts when its When is null or returns true. The first one with nothing
            // attached gives its AddLabel as the message.
            if (attachNow && new[] { bankProof, firstInvoice, declaration }.FirstOrDefault(f => (f.When?.Invoke() ?? true) && !f.HasAny) is { } missing)
                return $"{missing.AddLabel}.";
            return null;
        }

        internal string ShownPayeeName()
        {
            // For a new payee the name follows the mode: the new party's name, the client's own
            // name, or the record picked from the search.
            if (isNew)
                return mode() switch
                {
                    PayeeMode.New => party.Name(route()),
                    PayeeMode.Self => clientName,
                    _ => lookup.Picked?.Name ?? string.Empty
                };
            // An existing payee shows its LinkedTo name when it is non-empty, otherwise its own
            // name.
            return record.LinkedTo is { Length: > 0 } l ? l : record.Name;
        }

        internal string? IrdPrint()
        {
            // No IRD number is shown for the client itself or for a bureau.
            if (isSelf() || isBureau()) return null;
            var id = IrdNumberRules.AsIrdPrints(ChosenIrd());
            // Falls back to the number as entered when formatting gives nothing.
            return string.IsNullOrEmpty(id) ? ChosenIrd() : id;
        }

        internal MoneyCheck? BankCheck()
        {
            // An existing payee with unchanged bank details needs no check, shown by returning
            // null.
            if (!isNew && !MoneyCheckRules.BankDetailsChanged(record.BankAccountName, record.BankAccount, accountName.Value, account.Value)) return null;
            return new MoneyCheck("Check the bank details", MoneyCheckRules.PayeeRows(ShownPayeeName(), accountName.Value, account.Value, IrdPrint()));
        }

        /// <summary>The request the form's fields make, as <see cref="SaveAsync"/> sends it.</summary>
        internal SavePaymentArrangementRequest Request()
        {
            // The rate stays 0 when the arrangement is not rated or the rate is blank.
            var rateValue = 0m;
            if (rated() && rate.Blank is not null) TryDecimal(rate.Value, out rateValue);
            var irdPercentage = 0m;
            if (splitting()) TryDecimal(percentage.Value, out irdPercentage);

            // A non-contractor always lets everything through. A contractor follows the form only
            // when the editor may change the rule; otherwise the stored rule is kept, with
            // LetEverythingThrough as the default.
            var review = !isContractor() ? ClaimReviewRule.LetEverythingThrough
                       : editor.CanChangeReviewRule ? (overLimit() ? ClaimReviewRule.MoreThan : reviewRule.Selected == "No further review" ? ClaimReviewRule.NoFurtherReview : ClaimReviewRule.LetEverythingThrough)
                       : record?.ReviewRule ?? ClaimReviewRule.LetEverythingThrough;

            // Without permission, PayDirect keeps the stored value and defaults to true. The IRD
            // fields are set only when splitting. The limit and period are sent only with
            // MoreThan, and an unknown period becomes Fortnight.
            var request = new SavePaymentArrangementRequest
            {
                ContractorId = payeeId(),
                NewPayee = party is not null && creating() ? party.Request(route(), lookup.Query) : null,
                Name = isSelf() ? description.Blank : record?.Name,
                BankAccount = account.Blank,
                BankAccountName = accountName.Blank,
                Particulars = particulars.Blank,
                Code = code.Blank,
                Reference = reference.Blank,
                Rate = rateValue,
                Frequency = PayFrequencies[Math.Max(0, frequency.SelectedIndex)],
                FundingPurpose = isBureau() ? FundingPurpose.Other : purposes[purpose.SelectedIndex],
                Type = chosenType(),
                PayDirect = !editor.CanChangePaidDirect ? record?.PayDirect ?? true : direct.Selected == "Yes",
                GSTRegistered = showGst() ? gstClaimed.Selected == "Yes" : isContractor() && (record?.GSTRegistered ?? false),
                PayIRD = splitting(),
                IRDPercentage = splitting() ? irdPercentage : 0,
                IRDCode = splitting() ? IrdNumberRules.IncomeTaxCode(today) : null,
                IRDParticulars = splitting() ? IrdNumberRules.AsIrdPrints(ChosenIrd()) : null,
                SubmitNote = submitNote.Blank,
                PayeeConfirmedByPhone = asksPhone() && phoned.IsOn,
                UseInvoiceNumberAsReference = invref(),
                ReviewRule = review,
                ReviewLimit = review == ClaimReviewRule.MoreThan && TryDecimal(reviewLimit.Value, out var perLimit) ? perLimit : null,
                ReviewPeriod = review == ClaimReviewRule.MoreThan ? reviewPeriod.Selected switch
                {
                    "Week" => ClaimReviewPeriod.Week,
                    "Month" => ClaimReviewPeriod.Month,
                    _ => ClaimReviewPeriod.Fortnight
                } : null
            };
            return request;
        }

        internal async Task<string?> SaveAsync()
        {
            if (Refusal() is { } refusal) return refusal;

            var request = Request();

            try
            {
                if (record is null)
                {
                    // ??= keeps the new id, so a save retried after an attachment fails adds no
                    // second payee; the message asks for that retry.
                    added ??= await editor._apiClient.CreatePaymentArrangementAsync(editor._serviceClientId, request);
                    editor.SavedRecordId = added;
                    if (await editor.FlushFilesAsync(added.Value) is { } partial) return partial.Replace("The document was saved, but ", "The payee was added, but ") + " Save again to attach it.";
                }
                else
                {
                    await editor._apiClient.UpdatePaymentArrangementAsync(record.Id, request);
                    editor.SavedRecordId = record.Id;
                    // A file failure returns before the archive step, so the archived state stays
                    // as it was.
                    if (await editor.FlushFilesAsync(record.Id) is { } partial) return partial;
                    // Active or Not in use is the same either way.
                    var archived = state.Selected == "Archived";
                    // The archive call is made only with funding rights, and only when the chosen
                    // state differs from the stored one.
                    if (editor.CanManageFunding && archived != record.IsArchived) await editor._apiClient.SetPaymentArrangementArchivedAsync(record.Id, archived);
                }
                return null;
            }
            catch (Exception ex) { return editor.Said(ex); }
        }
    }

    private sealed class ContractorMatch
    {
        public int contractorId;

        /// <summary>
        /// Matches an arrangement by its contractor id.
        /// </summary>
        internal bool IsFor(PaymentArrangementDto p) => p.ContractorId == contractorId;
    }
}
