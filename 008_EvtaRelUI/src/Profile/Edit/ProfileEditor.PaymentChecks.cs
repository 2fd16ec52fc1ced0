using Raldalio.Application;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Documents;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Client.Support;
using Raldalio.Core.Enums;
using Raldalio.Core.Support;


namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// The end of the first commit's BuildPaymentForm: its refusal, its save and its money check. The rest of the method stands
/// in ProfileEditor.11.cs, which is built and refuses, saves and checks through PaymentFormScope (.28/.29). These three call
/// members written nowhere yet (NewParty.SignAs, AddFundingPayeeAsync, BuildNewPayee, FilesField.AttachAllAsync,
/// ReceiptMissing, Money, CollectChangeRequest, BeganAsConversation), and the refusal reads the name of a selected search
/// result, which a new reimbursement account never has.
/// </summary>
public sealed partial class ProfileEditor
{
    private bool BuildPaymentForm(UserDetailDto user, PaymentArrangementDto record)
    {
        // ... (the lines before stand in ProfileEditor.11.cs)

        // Returns the reason a save is refused, or null when it may go ahead. A new reimbursement
        // account must carry one of the names passed in: the description, the selected account
        // name, or the party's names chosen by how the payee signs.
        string refuse() => route() switch
        {
            PayeeRoute.Unchosen => "Choose who this account is for.",
            PayeeRoute.Reimbursement when isNew && !Raldalio.Core.Funding.PayeeRouteRules.NameAppearsOnAccount(ownName: description.Value, lookup?.Selected?.BankAccountName,
                lookup is { ExistingId: not null }
                    ? [party.First.Value, party.Last.Value]
                : lookup?.Type == PaymentInformationType.ContractorFacilitated
                    ? [party.CompanyName.Value, party.First.Value, party.Last.Value]
                : party.SignAs.Value == Raldalio.Client.Funding.PayeeRouteRules.SignAsCompany
                    ? [party.CompanyName.Value, party.First.Value, party.Last.Value]
                    : [$"{party.First.Value} {party.Last.Value}"])
                => "An account typed for this person has to name them on it — their own name or the account they are signed in as.",
            _ => null,
        };
        _refuse = refuse;

        // What has been added so far, so a second press does not add it twice if the first went part-way.
        int? added = null;
        // Can be pressed again after a failure. The payee is added once, and later presses skip
        // straight to the attachments. Each pass attaches the first item that still has pending
        // files, until none do. Any failure stops and returns a message, and the next press
        // resumes where it stopped.
        _commit = async () =>
        {
            if (added == null)
                {
                    try { added = (await rnb.AddFundingPayeeAsync(BuildNewPayee())).Id; }
                    catch (Exception e) { return e.ToUserMessage(); }
                }
                var files = new[] { bankProof, firstInvoice, declaration, agreements };
                while (files.Any(f => f.Pending.Count > 0))
                {
                    try { await files.First(f => f.Pending.Count > 0).AttachAllAsync(); }
                    catch (ReceiptMissing) { return ReceiptMissing.Guidance; }
                    catch (Exception e) { return e.ToUserMessage(); }
                }
                return null;
        };

        _moneyCheck = () =>
        {
            // Reimbursement has no money check.
            if (route() == PayeeRoute.Reimbursement) return default;
            var staging = new PaymentArrangementDto
            {
                Type = chosenType(),
                Rate = rate.DecimalValue,
                IRDPercentage = payIrd.Value == "Yes" ? percentage.DecimalValue : 0,
                BankAccount = account.Value.Formatted ?? string.Empty,
                BankAccountName = accountName.Value,
                StorageReference = payeeId() != null ? null : "new payee",
            };
            // Change-request fields hold staged edits, which take precedence over the saved
            // record.
            var fields = CollectChangeRequest();
            var existing = payeeId() != null ? _payments?.FirstOrDefault(p => p.Id == payeeId()) : null;
            // An empty staged account uses the existing payee's account. Otherwise a staged
            // BankAccount change wins, and failing that the existing account is used.
            var savedAccountName = staging.BankAccount.Length == 0
                ? existing?.BankAccount
                : fields.TryGetValue(nameof(PaymentArrangementDto.BankAccount), out var stagedAccount)
                    ? stagedAccount
                    : existing?.BankAccount;
            var threshold = route() == PayeeRoute.PayrollBureau
                ? Money.BureauThreshold(staging, Money.ParseMoney(savedAccountName))
                : Money.ContractorThreshold(staging);
            var irdAside = Money.IrdAside(staging);
            var charged = Money.YouInvoice(staging);
            // These overrides are applied after the threshold and amounts are worked out, so among
            // the calculations only ApprovalEvent sees them.
            if (fields.TryGetValue(nameof(PaymentArrangementDto.PayIRD), out var p))
            {
                staging.PayIRD = p == true;
            }

            if (fields.TryGetValue(nameof(PaymentArrangementDto.IRDPercentage), out var v) && v is decimal pct)
            {
                staging.IRDPercentage = pct;
            }

            // True when the account changed on an existing payee, or is unchanged on a new one.
            // For example, changed with an existing id gives true != false, which is true.
            bool nameChanging = account.Changed != (payeeId() == null);
            string begun = BeganAsConversation();
            // The charged and IRD amounts are left out when they equal the threshold or are zero.
            return new MoneyCheck(nameChanging, payeeId(), begun, Money.ApprovalEvent(staging, savedAccountName), $"{threshold:C2}", charged == threshold ? null : $"{charged:C2}", irdAside == 0 ? null : $"{irdAside:C2}");
        };
        return true;
    }
}
