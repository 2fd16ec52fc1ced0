using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    // Three actions on one client's deposit — money the client themselves paid in, which never enters the
    // payments queue and never reduces what a contractor is paid.

    /// <summary>
    /// What arrived, how, from whom — recorded against this client's deposit. No GST field and no receipt
    /// reference: a deposit is not a supply, and what identifies the payment is the bank reference, which is
    /// what is here.
    /// </summary>
    private bool BuildAddDeposit()
    {
        if (!CanManageDeposits || _buildingFor is not { } person)
            return false;

        MarkAdd();
        SaveLabel = "Record this deposit";
        SetHead("Record a deposit", "Money the client has paid in, held against their name.",
            "A deposit is the client's own money. It raises what they can spend, it never enters the payments queue, and it never reduces what a contractor is paid.");

        TextField amount = new("Amount", required: true,
            hint: "What arrived. No GST — a deposit is not a sale.");
        DateField received = new("Received on", DateTime.Today, required: true,
            hint: "The day the money arrived, not the day it is being recorded.");
        Items.Add(new FieldRow(amount, received));

        SelectField how = new("How it arrived", ArrivalLabels, ArrivalLabels[0], required: true);
        TextField reference = new("Bank reference", hint: "What appears on the statement, so this row can be found against it later.");
        Items.Add(new FieldRow(how, reference));
        TextField from = new("Received from", hint: "Who paid it in — the client, or somebody paying on their behalf.");
        Items.Add(new FieldRow(from));

        // The checks and the save read the live fields when they run.
        var form = new DepositForm { editor = this, person = person, amount = amount, received = received, how = how, reference = reference, from = from };
        _refuse = form.Rule;
        _commit = form.DoAsync;
        return true;
    }

    /// <summary>
    /// Refund some or all of the unspent balance back to the client. A reason is required and is not optional:
    /// a refund out of a balance nobody moved money through is the one place a deposit can be made to
    /// disappear, and the reason is the record that says why.
    /// </summary>
    private bool BuildDepositRefund()
    {
        // Nothing is built without a loaded deposit, because the refund is recorded against it.
        if (!CanManageDeposits || _buildingFor is not { } person || _deposit is null)
            return false;

        var unspent = _depositFigures.Unspent;

        MarkAdd();
        SaveLabel = "Record this refund";
        SetHead("Refund", "Return unspent money to the client.", "Part of the balance may be refunded and the rest left on the deposit.");

        Items.Add(new FieldRow(new LockedField("Unspent", FundingText.Cents(unspent),
            "What is held and not yet moved onto a funding line.")));

        TextField amount = new("Amount to refund", required: true,
            hint: $"Up to {FundingText.Cents(unspent)}. A smaller amount leaves the rest on the deposit.");
        DateField on = new("Refunded on", DateTime.Today, required: true);
        Items.Add(new FieldRow(amount, on));

        // The client's own bank account: never kept offline.
        TextField account = NeverOfflineField.Never(new TextField("Paid to",
            hint: "The client's own account, from their payment information."));
        Items.Add(new FieldRow(account));
        // Flags the form as holding bank details, in step with the never-offline field above.
        _holdsBankAccount = true;

        Items.Add(new GroupHead("Reason"));
        AreaField reason = new("Why",
            hint: $"Required — {12} characters or more. Kept with the entry and never shown to a client.");
        Items.Add(new FieldRow(reason));

        var form = new RefundForm { editor = this, person = person, amount = amount, unspent = unspent, on = on, account = account, reason = reason };
        _refuse = form.Rule;
        _commit = form.DoAsync;
        return true;
    }

    /// <summary>
    /// What happens to what is left on a deposit when the client exits — returned to them, or used.
    /// </summary>
    private bool BuildDepositExit()
    {
        if (!CanManageDeposits || _buildingFor is not { } person || _deposit is null)
            return false;

        var unspent = _depositFigures.Unspent;

        MarkAdd();
        SaveLabel = "Record the decision";
        SetHead("Unspent at exit", $"{FundingText.Cents(unspent)} is unspent.",
            "Somebody has to say what happens to it before the exit can be completed.");

        Items.Add(new FieldRow(new LockedField("Unspent", FundingText.Cents(unspent))));

        // In the order `ExitOutcomes` holds them, named by `DepositRules.Label` — never a second set of words
        // that has to be kept the same as its.
        string[] names = [.. ExitOutcomes.Select(DepositRules.Label)];
        // The first outcome starts out picked, so a choice is always shown.
        SelectField outcome = new("What happens to it", names, names[0], required: true);
        Items.Add(new FieldRow(outcome));

        Items.Add(new GroupHead("Reason"));
        AreaField reason = new("Why",
            hint: $"Required — {12} characters or more. It is the record of a decision, so it says who agreed to what.");
        Items.Add(new FieldRow(reason));

        var form = new ExitDecisionForm { editor = this, person = person, outcome = outcome, reason = reason };
        _refuse = form.Rule;
        _commit = form.DoAsync;
        return true;
    }
}
