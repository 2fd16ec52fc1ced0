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

        _refuse = () =>
        {
            // The same checks feed the live refusal and the save. The save parses again because
            // the values are local to each lambda.
            if (Validate() is { } v) return v;
            if (!received.TryParse(out var at) || at is null) return "Enter the day the money arrived.";
            // Zero and negative amounts are refused. The amount is held in cents from here on.
            if (!TryAmount(amount.Value, AmountFloor.MustExceedZero, out var cents, out var why)) return why;
            // Compared by date only, so any time today is accepted.
            if (at.Value.Date > DateTime.Today) return "A deposit cannot be recorded as arriving in the future.";
            return Option(how.Value, ArrivalLabels, ArrivalLabels) is not { } arrivalIndex ? "Pick how it arrived." : null;
        };

        _commit = async () =>
        {
            if (_refuse() is { } refused) return refused;
            if (!received.TryParse(out var at) || at is null) return "Enter the day the money arrived.";
            if (!TryAmount(amount.Value, AmountFloor.MustExceedZero, out var cents, out var why)) return why;

            try
            {
                // The label's position in ArrivalLabels picks the matching Arrivals value, so the
                // two arrays have to stay in the same order and length.
                await _apiClient.AddClientDepositAsync(person.Id, new(at.Value, cents, Arrivals[Array.IndexOf(ArrivalLabels, how.Value)], from.Blank, reference.Blank));
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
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

        _refuse = () =>
        {
            if (Validate() is { } v) return v;
            if (!on.TryParse(out var day) || day is null) return "Enter the day the refund was made.";
            if (!TryAmount(amount.Value, AmountFloor.MustExceedZero, out var cents, out var why)) return why;
            // A refund over the unspent balance is held for an override rather than refused
            // outright, where the rules allow one.
            if (Guidance(DepositRules.Describe(DepositRules.AdministerRefund(cents, unspent)), NeedsOverride) is { } held) return held;
            return DepositRules.ReasonMinimumCharacters(reason.Value, 12) is { } terse
                ? $"Say why, in {12} characters or more — {terse}." : null;
        };

        _commit = async () =>
        {
            if (_refuse() is { } refused) return refused;
            if (!on.TryParse(out var day) || day is null) return "Enter the day the refund was made.";
            if (!TryAmount(amount.Value, AmountFloor.MustExceedZero, out var cents, out var why)) return why;
            if (HoldForOverride() is { } withheld) return withheld;

            try
            {
                // The server's reply is dropped. A save that does not throw always counts as a
                // success.
                return await _apiClient.AdministerClientDepositAsync(person.Id, _deposit, new()
                {
                    Action = DepositAction.Refund,
                    Amount = cents,
                    On = day.Value,
                    Payee = account.Blank,
                    To = Overriding && NeedsOverride(cents, 0) ? DepositOutcome.WriteOff : null,
                    Reason = reason.Value,
                    Overriding = Overriding,
                }) is null ? null : null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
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

        _refuse = () =>
        {
            if (Validate() is { } v) return v;
            if (Option(outcome.Value, names, ExitOutcomes) is not { } chosenIndex) return "Pick what happens to it.";
            return DepositRules.ReasonMinimumCharacters(reason.Value, 12) is { } terse
                ? $"Say why, in {12} characters or more — {terse}." : null;
        };

        _commit = async () =>
        {
            if (_refuse() is { } refused) return refused;
            if (Option(outcome.Value, names, ExitOutcomes) is not { } chosen) return "Pick what happens to it.";
            try
            {
                var (result, failure) = await ApplyDepositActionAsync(person.Id, _deposit, new()
                {
                    Action = DepositAction.Exit,
                    Outcome = chosen,
                    Reason = reason.Value,
                });
                // A failure the action reports is returned as the refusal, and no payload is set.
                if (failure is not null) return failure;
                // The changed deposit is handed back for the page to refresh from. With no result,
                // no payload is set.
                Payload = result is null ? null : new SaveOutcome(nameof(ClientDepositDto), result, "", 0, person.Id);
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>The methods in the order of <see cref="ArrivalLabels"/>: the same set as <see cref="ArrivalMethods"/>.</summary>
    static FundsArrivalMethod[] Arrivals => ArrivalMethods;

    /// <summary>The changed record a save hands back for the page to refresh from; null when it hands none.</summary>
    public SaveOutcome? Payload { get; private set; }

    /// <summary>
    /// The first thing a shown field lacks: a required one left empty, or one whose own check fails.
    /// It reads the fields without marking them touched, so a fresh form shows no errors.
    /// </summary>
    private string? Validate()
    {
        foreach (var field in Fields())
        {
            if (field.Required && string.IsNullOrWhiteSpace(field.Raw)) return $"{field.Label} is required.";
            if (field.Bad) return field.BadMessage;
        }
        return null;
    }

    /// <summary>
    /// Reads a typed amount (a plain number, no symbol) to the cent, against its floor; why not
    /// when it cannot be read or falls below the floor.
    /// </summary>
    private static bool TryAmount(string? typed, AmountFloor floor, out decimal cents, out string why)
    {
        cents = 0;
        why = string.Empty;
        if (string.IsNullOrWhiteSpace(typed) || !TryDecimal(typed, out var value))
        {
            why = "The amount reads like 2500.00.";
            return false;
        }
        cents = Math.Round(value, 2, MidpointRounding.AwayFromZero);
        if (cents < 0 || (cents == 0 && floor == AmountFloor.MustExceedZero))
        {
            why = floor == AmountFloor.MustExceedZero ? "The amount has to be more than zero." : "The amount cannot be below zero.";
            return false;
        }
        return true;
    }

    /// <summary>The label picked, or null when it is none of <paramref name="labels"/>.</summary>
    private static string? Option(string? picked, IReadOnlyList<string> labels, IReadOnlyList<string> values)
        => Array.IndexOf([.. labels], picked) is var i and >= 0 ? values[i] : null;

    /// <summary>The value standing where the picked label stands, or null when it is none of them.</summary>
    private static T? Option<T>(string? picked, IReadOnlyList<string> labels, IReadOnlyList<T> values) where T : struct
        => Array.IndexOf([.. labels], picked) is var i and >= 0 ? values[i] : null;

    /// <summary>
    /// The words a refund meets: held for an administrator's override where the rules allow one
    /// (<paramref name="overridable"/>), else refused outright.
    /// </summary>
    private string? Guidance(RefundGuidance guidance, Func<decimal, decimal, bool> overridable)
        => guidance.Refusal is not { } refusal ? null
            : overridable(guidance.Amount, guidance.Unspent) ? Rule(refusal) : refusal;

    /// <summary>A refund past what is unspent is the rule an administrator may override.</summary>
    private static bool NeedsOverride(decimal amount, decimal unspent) => amount > unspent;

    /// <summary>
    /// Sends a refund or an exit decision; the office's refusal comes back as the failure, and
    /// the deposit as it now stands, read again, as the result.
    /// </summary>
    private async Task<(ClientDepositDto? result, string? failure)> ApplyDepositActionAsync(int clientId,
        ClientDepositDto deposit, AdministerDepositRequest request)
    {
        try { await _apiClient.AdministerClientDepositAsync(clientId, deposit, request); }
        catch (ApiException refused) when (refused.IsRefusal) { return (null, refused.Message); }
        return (await _apiClient.GetDepositAsync(clientId) ?? deposit, null);
    }
}

/// <summary>Whether an amount may be zero, or has to be more.</summary>
public enum AmountFloor
{
    MayBeZero,
    MustExceedZero,
}

/// <summary>What a save hands back: the kind of record, the record, its reference, how many and whose.</summary>
public sealed record SaveOutcome(string Kind, object Record, string Reference, int Count, int PersonId);
