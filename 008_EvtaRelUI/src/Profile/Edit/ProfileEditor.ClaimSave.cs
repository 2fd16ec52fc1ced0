/*
 * Saves a claim form and runs the editor's small deposit, refund, exit-decision and consent forms,
 * each turning user input into one API request and a message for the user. DoSaveAsync checks
 * required fields, then for new claims the funder rule and the override hold, then creates or
 * updates the claim, attaches files and saves the roster. The `created` field and the editor's
 * `_commitMayHaveLanded` flag carry what is known about a half-finished save into the next
 * attempt. The deposit, refund and exit forms call Rule before sending and turn any exception into
 * a message through editor.Said.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Entities.Tenant.Consents;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
  private sealed partial class ClaimFormScope
  {
    /// <summary>
    /// The string it returns is always a message from whichever step ended the save: a missing
    /// field, a rule refusal, the override hold, a filing failure, Refused for a thrown exception,
    /// or the roster save's own result.
    /// </summary>
    public async Task<string> DoSaveAsync()
    {
      // Runs before any network call, so an incomplete form never reaches the server.
      string? said = ClaimMissing();
      if (said is not null) return said;

      // The funder's own rules, checked before a new claim is saved. A
      // correction is not a new claim and is never asked.
      if (isNew)
      {
        string? overCap = editor.Rule(ClaimRules.AfterDocumentEnd(line?.ClaimsStopAtDocumentEnd ?? false, lineLabel, doc.EndDate, today, editor.ReadsOwnRecord));
        if (overCap is not null) return overCap;
      }

      // Also only for new claims; any held message is returned as it stands and nothing is sent.
      if (isNew && editor.HoldForOverride() is { } held) return held;

      PaymentArrangementDto payee = PaidTo()!;
      // The parse results are ignored because the checks above are expected to have passed. If a
      // date is still empty, `.Value` below throws inside the try and the user gets Refused's
      // message.
      from.TryParse(out var datedFrom);
      to.TryParse(out var datedTo);
      TryAmount(out var money);
      // `purposes` runs parallel to the select's entries, and the administration-fee flag is
      // derived from the chosen purpose rather than asked for separately.
      var chosenPurpose = purposes[purpose.SelectedIndex];
      var admin = chosenPurpose == FundingPurpose.Administration;

      try
      {
        int ID;
        if (claim is null)
        {
          // Remembered the moment the save is accepted, before a single
          // await: if the connection drops after this the user is still
          // here, tries again, and this branch no longer runs.
          if (created is int recorded) { ID = recorded; }
          else
          {
            // A new claim sends InvoiceGstShown as null and carries OverrideRules and the roster
            // invoice id, which the update request does not.
            ID = await editor._apiClient.CreateClaimAsync(new CreateServiceClaimRequest
            {
              ServiceDocumentId = documentId, OverrideRules = editor.Overriding, Date = today, ClaimStartDate = datedFrom.Value, ClaimEndDate = datedTo.Value, Amount = money,
              FundingPurpose = chosenPurpose, IsAdministrationFee = admin,
              PaymentInformationId = payee.Id, Reference = reference.Blank,
              Notes = note.Blank, AdminNotes = adminNote.Blank, PayInAdvance = PaidInAdvance(),
              HasProofOfPayment = proof.HasAny,
              HasInvoice = invoices.HasAny,
              InvoiceGstShown = null,
              InvoiceAddressedTo = SelectedAddressedTo(), InvoiceBankAccount = bankOnInvoice.Blank,
              OwnRosterInvoiceId = editor._ownInvoiceId,
            });
          }
          // Stored even when the id was reused, so every later retry skips the create.
          created = ID;

          // A non-null result is the filing's failure message. On a new claim that failure
          // triggers a rollback of the claim.
          string? filing = await editor.FlushFilesAsync(ID);
          if (filing is not null)
          {
            // The claim is right, the write is what failed: take it back
            // off the account now, while we are here and still signed in.
            // If even this fails the message says so plainly - there must
            // never be a claim the user was told did not appear.
            try
            {
              using (Continuation.Begin())
                await editor._apiClient.DeleteClaimAsync(ID, null);
              // The delete went through, so a retry must create a fresh claim, and the claim is
              // known not to be on the record.
              created = null;
              editor._commitMayHaveLanded = false;
              // For example, if the filing message were NotAttached followed by
              // LookBeforeAddingAgain, both are removed and only the rest of its wording is
              // appended here.
              return "The claim was not added: its invoice could not be attached. "
                // The filing's own wording, less what the line above
                // already says.
                + filing.Replace(ProfileEditor.NotAttached, string.Empty)
                        .Replace(ProfileEditor.MayNotBeAttached, string.Empty)
                        .Replace(ProfileEditor.LookBeforeAddingAgain, string.Empty)
                        .Replace(ProfileEditor.LookLaterBeforeAddingAgain, string.Empty);
            }
            catch (Exception abandoning)
            {
              // Only these two connectivity kinds count as offline. Any other failure means the
              // server answered and refused the delete.
              bool offline = abandoning is ConnectivityException { Kind: ConnectivityKind.NotSent or ConnectivityKind.MightAlreadyHaveCommitted };
              // Item2 of the flush outcome, or an exception that may still land, means the server
              // may not have caught up yet, so the user is told to look in a few minutes.
              bool stillThere = editor._flushOutcome.Item2
                || abandoning is ConnectivityException { MayStillLand: true };
              string look = "Look at the client's claims" + (stillThere ? " in a few minutes" : "");
              // With no connection, or one that failed after the delete may have gone, the delete's
              // fate is unknown, so the form keeps the flag saying the claim may be on the record.
              if (offline) editor._commitMayHaveLanded = true;

              // Three cases in order. If the flush outcome's Item1 is set, the claim and its
              // invoice are both uncertain. If offline, only the claim's presence is uncertain.
              // Otherwise the claim is known to be on the record without its invoice, and the user
              // is pointed to Edit.
              string detail = editor._flushOutcome.Item1
                ? $"The claim may be on the record, with or without its invoice: {abandoning.ToClause()} {look} before adding it or its invoice again."
                : offline
                ? $"The claim's invoice could not be attached, and the claim may still be on the record: {abandoning.ToClause()} {look} before adding it again."
                : filing + " The claim is on the record without its invoice, and taking it back out failed: " + abandoning.ToClause() + " Attach the invoice from the claim's Edit.";
              return detail;
            }
          }

          // Only reached after the claim exists and its files attached. The roster save's result
          // becomes the save's answer.
          await editor.SendClaimReadAnswersAsync(ID, payee, reference.Blank, money,
            datedFrom, datedTo, bankOnInvoice.Blank);
          return await editor.SaveAgencyRosterAsync(ID);
        }

        // Edit path: the claim keeps its original Date, Status and InvoiceGstShown, and the funder
        // rule and override were not consulted.
        var original = claim!;
        ID = original.Id;
        await editor._apiClient.UpdateClaimAsync(ID, new UpdateServiceClaimRequest
        {
          Date = original.Date, ClaimStartDate = datedFrom.Value, ClaimEndDate = datedTo.Value, Amount = money,
          FundingPurpose = chosenPurpose, IsAdministrationFee = admin,
          PaymentInformationId = payee.Id, Reference = reference.Blank,
          Notes = note.Blank, AdminNotes = adminNote.Blank, PayInAdvance = PaidInAdvance(),
          Status = original.Status, HasProofOfPayment = proof.HasAny,
          InvoiceGstShown = original.InvoiceGstShown,
          InvoiceAddressedTo = SelectedAddressedTo(), InvoiceBankAccount = bankOnInvoice.Blank,
        });

        // Unlike a new claim, a failed attachment on an edit is only reported. The update stays in
        // place.
        if (await editor.FlushFilesAsync(ID) is string notFiled) return notFiled;
        return await editor.SaveAgencyRosterAsync(ID);
      }
      catch (Exception saveFailed)
      {
        // Catches failures from create, update, read answers and roster alike, including a failure
        // from the initial create before `created` was set.
        return editor.Refused(saveFailed);
      }
    }
  }

  /// <summary>
  /// Offers to make the chosen funding purpose the payee's default, and pre-fills the purpose from
  /// a payee that already has one.
  /// </summary>
  private sealed class DefaultPurposeOffer
  {
    /// <summary>
    /// The label this offer last filled in. A later payee change may overwrite the purpose only
    /// while it still equals this, so a user's own choice is never replaced.
    /// </summary>
    public string? seeded;
    /// <summary>
    /// Payee ids already asked or declined, so the question is not repeated for them.
    /// </summary>
    public HashSet<int> answered;

    // What was done with the default, in words.
    public string? saidDefault;

    public ClaimFormScope form;

    /// <summary>
    /// Chains onto the existing Edited handler, which runs first. For example, choosing payee A
    /// with default Legal fills in and seeds Legal. Switching to payee B with default Travel
    /// replaces it, because Legal still equals the seeded value. Had the user picked another
    /// purpose, it would have stayed.
    /// </summary>
    public void ParseFundingPurposeControl()
    {
      Action? inner = form.payee.Edited;
      form.payee.Edited = () =>
      {
        inner?.Invoke();
        var paidTo = form.PaidTo();
        if (paidTo is not null && paidTo.FundingPurpose != FundingPurpose.None)
        {
          if (form.purpose.Selected is null || form.purpose.Selected == seeded)
          {
            seeded = FundingPurposeText.Label(paidTo.FundingPurpose);
            form.purpose.Set(seeded);
          }
        }
      };
    }

    /// <summary>
    /// A question is returned only for a payee with no default who hasn't been answered yet, and
    /// only once a purpose is selected.
    /// </summary>
    public string? Prompt()
    {
      var paidTo = form.PaidTo();
      return paidTo is not null && paidTo.FundingPurpose == FundingPurpose.None
      && answered.Contains(paidTo.Id) == false
      && form.SelectedPurpose() is FundingPurpose chosen
        ? paidTo.Name + " has no default funding purpose. Make " + FundingPurposeText.Label(chosen)
          + " their default, so it fills in on their next claim?"
        : null;
    }

    /// <summary>
    /// On success the local payee is also updated, so Prompt stops asking and the next payee change
    /// pre-fills from it. Success or failure, the payee is marked answered and the editor is told
    /// to redraw.
    /// </summary>
    public async Task DoAsync()
    {
      var paidTo = form.PaidTo();
      if (paidTo is null || form.SelectedPurpose() is not FundingPurpose chosen) return;

      try
      {
        await form.editor._apiClient.SetPaymentArrangementDefaultPurposeAsync(paidTo.Id, chosen);
        paidTo.FundingPurpose = chosen;
        paidTo.PurposeDisplay = FundingPurposeText.Label(chosen);
        saidDefault = FundingPurposeText.Label(chosen) + " is now " + paidTo.Name + "'s default funding purpose.";
      }
      catch (Exception setFailed)
      {
        saidDefault = "The default was not set: " + setFailed.ToUserMessage();
      }

      answered.Add(paidTo.Id);
      form.editor.Changed?.Invoke();
    }

    public void Decline()
    {
      var paidTo = form.PaidTo();
      if (paidTo is not null) answered.Add(paidTo.Id);
      form.editor.Changed?.Invoke();
    }

    public string? Result()
    {
      return saidDefault;
    }
  }

  private sealed class DepositForm
  {
    public TextField amount;
    public DateField received;
    public ProfileEditor editor;
    public UserDetailDto person;
    public SelectField how;
    public TextField reference;
    public TextField from;

    /// <summary>
    /// Blank input is refused even if TryDecimal accepts it.
    /// </summary>
    public bool Can(out decimal value) => TryDecimal(amount.Value, out value) && amount.Value.Trim().Length > 0;

    /// <summary>
    /// Checks run in order and the first failure is returned: amount format, positive amount, date
    /// format, then a date no later than today, which is allowed.
    /// </summary>
    public string? Rule()
    {
      if (!(Can(out var money))) return "The amount reads like 2,500.00.";
      if (money <= 0) return "A deposit is money coming in, so the amount is positive.";
      var paidOn = received.TryParse(out var moment) ? moment : null;
      if (paidOn is null) return "The date received reads like 2026-09-03.";
      if (paidOn.Value.Date > DateTime.Today) return "A deposit cannot be recorded as arriving in the future.";
      return null;
    }

    public async Task<string?> DoAsync()
    {
      var refused = Rule();
      if (refused is not null) return refused;

      // Both parses are repeated only to get their values, since Rule has already passed them. The
      // `?? DateTime.Today` fallback is therefore not reached.
      Can(out var money);
      received.TryParse(out var when);
      try
      {
        return await editor._apiClient.RecordDepositAsync(person.Id, new RecordDepositRequest
        {
          Amount = money,
          ReceivedOn = when ?? DateTime.Today,
          HowItArrived = ProfileEditor.ArrivalMethods[Math.Max(0, how.SelectedIndex)],
          BankReference = reference.Blank,
          ReceivedFromName = from.Blank,
        });
      }
      catch (Exception recordFailed) { return editor.Said(recordFailed); }
    }
  }

  private sealed class RefundForm
  {
    public TextField amount;
    /// <summary>
    /// The amount still available, which DepositRules.RefundRefusal checks the refund against.
    /// </summary>
    public decimal unspent;
    public AreaField reason;
    public DateField on;
    public ProfileEditor editor;
    public UserDetailDto person;
    public TextField account;

    public bool Can(out decimal value) => TryDecimal(amount.Value, out value) && amount.Value.Trim().Length > 0;

    /// <summary>
    /// Order: amount format, the amount against `unspent`, a reason, then a parseable date. Unlike
    /// a deposit, no future-date check is made.
    /// </summary>
    public string? Rule()
    {
      if (!(Can(out var money))) return "The amount to refund reads like 500.00.";
      var tooMuch = DepositRules.RefundRefusal(money, unspent);
      if (tooMuch is not null) return tooMuch;
      var unexplained = DepositRules.ReasonRefusal(reason.Blank);
      if (unexplained is not null) return unexplained;
      if (!on.TryParse(out var refundedOn) || refundedOn is null) return "The date refunded reads like 2026-09-20.";
      return null;
    }

    public async Task<string?> DoAsync()
    {
      var refused = Rule();
      if (refused is not null) return refused;

      Can(out var money);
      on.TryParse(out var when);
      try
      {
        return await editor._apiClient.RefundDepositAsync(person.Id, new RefundDepositRequest
        {
          Amount = money,
          RefundedOn = when ?? DateTime.Today,
          PaidToAccount = account.Blank,
          Reason = reason.Blank ?? string.Empty,
        });
      }
      catch (Exception refundFailed) { return editor.Said(refundFailed); }
    }
  }

  private sealed class ExitDecisionForm
  {
    public AreaField reason;
    public ProfileEditor editor;
    public UserDetailDto person;
    public SelectField outcome;

    /// <summary>
    /// The exit decision's only check is that a reason is given, by the same rule refunds use.
    /// </summary>
    public string? Rule() => DepositRules.ReasonRefusal(reason.Blank);

    public async Task<string?> DoAsync()
    {
      var refused = Rule();
      if (refused is not null) return refused;

      try
      {
        return await editor._apiClient.RecordDepositExitDecisionAsync(person.Id, new RecordDepositExitDecisionRequest
        {
          Outcome = ProfileEditor.ExitOutcomes[Math.Max(0, outcome.SelectedIndex)],
          Reason = reason.Blank ?? string.Empty,
        });
      }
      catch (Exception decisionFailed) { return editor.Said(decisionFailed); }
    }
  }

  private sealed class ConsentMatch
  {
    public int id;

    /// <summary>
    /// An instance method, so it can be passed as a predicate that keeps the consent with this id.
    /// </summary>
    public bool Test(ClientConsentDto c) => c.Id == id;
  }

  private sealed partial class ConsentForm
  {
    public SelectField kind;
    public DateField given;
    public SelectField use;
    public TextField name;
    public TextField organisation;
    public TextField relationship;
    public AreaField note;
    public ClientConsentDto consent;
    public ProfileEditor editor;
    public UserDetailDto user;

    /// <summary>
    /// `ConsentRules.Kinds` runs parallel to the select's entries. With nothing selected this
    /// returns null, so IsAgencyRepresentative and IsSelfOrGuardian both answer false.
    /// </summary>
    public ConsentKind? WhoseIts()
      => kind.SelectedIndex >= 0 ? ConsentRules.Kinds[kind.SelectedIndex] : null;

    public bool IsAgencyRepresentative() => WhoseIts() == ConsentKind.AgencyRepresentative;

    public bool IsSelfOrGuardian()
    {
      var whoseIts = WhoseIts();
      return whoseIts is ConsentKind.Self or ConsentKind.ParentOrGuardian;
    }
  }
}
