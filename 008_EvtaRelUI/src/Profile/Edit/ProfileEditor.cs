using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// A claim, on the one form.
///
/// The payee is chosen from the payment information the client owns,
/// rather than typed. Only approved arrangements are offered, because an
/// unapproved one is refused on save and there was no reason to offer it.
/// </summary>
public sealed partial class ProfileEditor
{
    public void SetConsents(Raldalio.Application.DTOs.Consents.ClientConsentsDto consents) => _consents = consents;

    /// <summary>
    /// The key is a consent id in text form. A non-numeric key, unloaded consents or an unknown id
    /// all give null, which BuildConsent treats as a new consent.
    /// </summary>
    Raldalio.Application.DTOs.Consents.ClientConsentDto Consent(string key) =>
        int.TryParse(key, out int id) ? _consents?.Consents.FirstOrDefault(c => c.Id == id) : null;

    bool BuildConsent(Raldalio.Application.DTOs.Users.UserDetailDto user,
        Raldalio.Application.DTOs.Consents.ClientConsentDto consent)
    {
        // False means no form is built: the user may not edit records, or consents have not been
        // set yet.
        if (!CanEditRecords || _consents == null) return false;

        string first = TaxiFirst(user);
        bool creating = consent == null;

        var kind = new SelectField(
            label: "Kind",
            options: Raldalio.Client.Profile.ConsentRules.Recorded
                .Select(Raldalio.Client.Profile.ConsentRules.KindLabel).ToList(),
            value: consent == null ? null : Raldalio.Client.Profile.ConsentRules.KindLabel(consent.Kind),
            required: true,
            note: null) { AsSegments = true };

        var use = new SelectField(
            label: "Used for",
            options: Raldalio.Client.Profile.ConsentRules.MediaUses
                .Select(Raldalio.Client.Profile.ConsentRules.MediaUseLabel).ToList(),
            value: consent?.MediaUse == null ? null
                : Raldalio.Client.Profile.ConsentRules.MediaUseLabel(consent.MediaUse.Value),
            required: true, note: null);

        // Who the consent is for, when it is consent from someone else. Empty
        // for the client's own, which is most of them.
        var name = new TextField("Name", consent?.Name, false, null,
            $"The person. Leave it empty where it is an organisation.");
        var relationship = new TextField("Relationship", consent?.Relationship, false, null,
            $"To {first}, such as Mother or Advocate.");
        var organisation = new TextField("Organisation", consent?.Organisation, false, null,
            "Optional, or the organisation alone.");

        var given = new DateField("Given on", consent?.GivenOn ?? NzClock.Now.Date, true,
            $"The day it was given, or recorded.");

        var note = new AreaField("Note", consent?.Note, "Optional. Anything it does not cover, word for word.") { Verbatim = true };

        // The item list is rebuilt from scratch so that a second build does not stack rows onto
        // the first.
        Items.Clear();
        if (creating)
            Items.Add(new FieldRow(kind));
        else
            Items.Add(new FieldRow(
                new LockedField("Kind", Raldalio.Client.Profile.ConsentRules.KindLabel(consent.Kind),
                    Raldalio.Client.Profile.ConsentRules.KindHint(consent.Kind, first))));

        // These conditions read kind.Selected on each render, so choosing a kind shows or hides
        // its rows without a rebuild. For an existing consent the kind picker is never added, so
        // these rows depend on what kind.Selected holds.
        Items.Add(new FieldRow(use) { When = () => Raldalio.Client.Profile.ConsentRules.CanPublish(kind.Selected) });
        Items.Add(new FieldRow(name, relationship)
                { When = () => Raldalio.Client.Profile.ConsentRules.HasGiverDetail(kind.Selected) });
        Items.Add(new FieldRow(organisation)
                { When = () => Raldalio.Client.Profile.ConsentRules.HasGiverDetail(kind.Selected) });
        Items.Add(new FieldRow(given) { When = () => Raldalio.Client.Profile.ConsentRules.GivenRelevant(kind.Selected) });
        Items.Add(new FieldRow(note) { When = () => Raldalio.Client.Profile.ConsentRules.NoteRelevant(kind.Selected) });

        if (consent != null)
        {
            var settled = consent;
            Items.Add(new GroupHead("On the record"));
            Items.Add(new FieldRow(new LockedField("Recorded by", settled.RecordedByName ?? "Not recorded")));
            string badge = Raldalio.Client.Profile.ConsentRules.WithdrawnBadge(settled);
            if (badge != null)
                Items.Add(new FieldRow(new LockedField(
                    settled.Kind == Raldalio.Core.Entities.Tenant.Consents.ConsentKind.Restriction ? "Ended" : "Withdrawn",
                    settled.WithdrawnByName != null ? $"{badge} by {settled.WithdrawnByName}" : badge)));
        }

        WireFields();
        if (creating)
        {
            MarkAdd(true);
            SetHead("Consent", $"What {first} has agreed to, or who must not be told about them.");
        }
        else
        {
            // An end action is offered only while the consent has no withdrawal date. The action
            // key carries the consent id.
            SetHead(Raldalio.Client.Profile.ConsentRules.Title(consent),
                Raldalio.Client.Profile.ConsentRules.Meta(consent));

            // A consent that has already been settled is a record of a
            // decision taken, and is not withdrawn twice.
            if (!consent.WithdrawnOn.HasValue)
                Ending(Raldalio.Client.Profile.ConsentRules.EndWord(consent.Kind), $"withdrawconsent:{consent.Id}");
        }

        // The checks ConsentForm's save (ProfileEditor.LineTransfer.cs) makes stand before this save too: a
        // kind is picked, photos and video say what they may be used for, and where the rows for
        // who gave it are shown, a person or an organisation is named.
        _refuse = () =>
        {
            if (kind.Selected is null) return "Choose the kind of consent.";
            if (Raldalio.Client.Profile.ConsentRules.CanPublish(kind.Selected) && use.Selected is null)
                return "Choose what it may be used for.";
            if (Raldalio.Client.Profile.ConsentRules.HasGiverDetail(kind.Selected)
                && name.Blank is null && organisation.Blank is null)
                return "Give the person's name, or the organisation's.";
            return null;
        };

        _commit = async () =>
        {
            // A partly typed date is not parsed. Such a date, or an empty one, is saved as today.
            string entered = given.Value;
            System.DateTime? when = Raldalio.Client.Common.FormDates.IsComplete(entered)
                ? Raldalio.Client.Common.FormDates.Parse(entered) : (System.DateTime?)null;

            // An id of 0 is sent when creating.
            var dto = new Raldalio.Application.DTOs.Consents.ClientConsentDto
            {
                Id = consent?.Id ?? 0,
                Kind = Raldalio.Client.Profile.ConsentRules.KindOf(kind.Selected),
                MediaUse = Raldalio.Client.Profile.ConsentRules.MediaUseOf(use.Selected),

                Name = name.Value, Relationship = relationship.Value, Organisation = organisation.Value,
                GivenOn = when ?? NzClock.Now.Date, Note = note.Value,
            };

            // A failure is returned as a message for the form, and a null return means the save
            // succeeded.
            try
            {
                await _apiClient.SaveClientConsentAsync(user.Id, dto);
            }
            catch (System.Exception ex)
            {
                // A rule the host refused with is put to an administrator, as ConsentForm's save does.
                if (ex is Raldalio.Client.ApiException { ErrorCode: "SERVICE_RULE" }) return Refused(ex);
                return Raldalio.Client.Messaging.WebErrors.MessageOf(ex, "The consent could not be saved.");
            }
            return null;
        };
        return true;
    }

    bool BuildClaimForm(int documentId, Raldalio.Application.DTOs.Services.ServiceClaimListDto claim)
    {
        // An unknown document id builds nothing and returns false.
        if (!_documentClaims.TryGetValue(documentId, out Raldalio.Application.DTOs.Services.ServiceDocumentClaimsDto doc)) return false;

        // The local calendar day is the basis for the ended-recently, ended-long-ago and
        // started-in-future checks.
        var today = System.DateTime.Today;

        var line = ServiceLine(doc.ServiceLineId);
        var lineLabel = line?.ServiceTypeName ?? "This service line";

        string span = Raldalio.Client.Funding.FundingText.Range(doc.StartDate, doc.EndDate);
        bool isNew = claim == null;

        // A paid claim is settled, and the amount it paid off is already
        // out of what is left to spend. Letting it be edited would move
        // that total without moving the money, which is exactly what a
        // credit claim exists to set right instead.
        bool readOnly = claim != null && Raldalio.Core.Funding.ClaimRules.IsReadOnly(claim.Status);

        bool administrationFee = claim?.IsAdministrationFee ?? false;

        // An administration-fee claim draws on the admin pot as it stands. Any other claim uses
        // LeftFor over the support pot with the claim passed in. Per the hint below, an edited
        // claim's own amount is given back, so resaving it unchanged is not refused for exceeding
        // itself.
        decimal left = administrationFee ? doc.Pots.AdminLeft : Raldalio.Client.Profile.ClientFundingRules.LeftFor(doc.Pots.SupportLeft, claim);

        // The form's state, which the checks and the save read again when they run.
        var form = new ClaimFormScope
        {
            editor = this, documentId = documentId, doc = doc, claim = claim, line = line, lineLabel = lineLabel,
            isNew = isNew, readOnly = readOnly, left = left, today = today, pid = claim?.PaymentInformationId,
        };

        _openClaim = form;

        MarkAdd(isNew);
        if (isNew) SaveLabel = "Add this claim";

        if (readOnly)
        {
            Eyebrow = "Claim";
            SaveLabel = "Close";
        }

        string head = "Claim", meta = isNew
            ? (_queueRow?.ForLine is { } person ? $"{person} · {lineLabel} · {span}" : $"{lineLabel} · {span}")
            : $"{claim.Reference.Or()} · {claim.PayeeName.Or()} · {Raldalio.Client.Funding.FundingText.Cents(claim.AmountExcludingGst)} excluding GST";
        SetHead(head, meta,
            readOnly ? $"A paid claim is read-only: the money has come off what is left to spend. It is reversed with a credit claim, never edited." : null);

        Items.Add(new FieldRow(new LockedField("Against", $"{lineLabel} · {span}")));
        Items.Add(new FieldRow(new LockedField("Left on this service authorisation", Raldalio.Client.Funding.FundingText.Cents(left),
            (isNew || administrationFee)
                ? "A claim for more than this is refused."
                : "With this claim's own amount given back. A change to more than this is refused.")));
        if (!isNew)
            Items.Add(new FieldRow(new LockedField("Claim number", claim.Id.ToString())));
        if (isNew)
        {
            // At most one of the two warnings shows. The recent case is tested first and the
            // long-ago case states more than two weeks.
            if (Raldalio.Core.Funding.ClaimRules.EndedRecently(doc.EndDate, today))
                Items.Add(new NoteLine($"This service authorisation ended {Raldalio.Client.Funding.FundingText.Day(doc.EndDate)}. " +
                    "A claim into it is a late claim against a closed period — check the dates before you add.", "warn"));
            else if (Raldalio.Core.Funding.ClaimRules.EndedLongAgo(doc.EndDate, today))
                Items.Add(new NoteLine(
                    $"This service authorisation ended {Raldalio.Client.Funding.FundingText.Day(doc.EndDate)}, more than two weeks ago. " +
                    "Adding into it re-opens a settled period.", "warn"));
        }

        // A claim that is not in review gets no status line. Each other state says what a save
        // will do to the review in progress.
        if (claim is { ReviewStatus: not Raldalio.Core.Enums.ClaimReviewStatus.NotInReview } withReview)
        {
            string status = withReview.ReviewStatus switch
            {
                Raldalio.Core.Enums.ClaimReviewStatus.Returned =>
                    $"Returned{(withReview.ReviewedByName != null ? $" by {withReview.ReviewedByName}" : string.Empty)} — " +
                    $"{withReview.ReturnReason}. " +
                    (withReview.Amount < 0 && CreditIsRequest
                        ? "Delete it and send a new request."
                        : "Saving resubmits it for review."),

                Raldalio.Core.Enums.ClaimReviewStatus.Approved =>
                    $"Reviewed{(withReview.ReviewedByName != null ? $" by {withReview.ReviewedByName}" : string.Empty)}. " +
                    "Editing it re-runs every check.",

                Raldalio.Core.Enums.ClaimReviewStatus.ManualReview =>
                    $"With Finance — {withReview.ReviewReason}. " +
                    "Saving cancels the review in progress and starts it again.",

                _ => $"Held for review — {withReview.ReviewReason}. " +
                     "Saving cancels the review in progress and starts it again.",
            };
            // Only an approved review is shown without the warning style.
            Items.Add(new NoteLine(status, withReview.ReviewStatus == Raldalio.Core.Enums.ClaimReviewStatus.Approved ? null : "warn"));
        }

        // A payee is chosen from the client's own payment information, not
        // typed. Only approved arrangements are offered: an unapproved one is
        // refused on save. The claim's own payee is kept, so a claim still
        // shows who it paid.
        var payees = _payments
            .Where(p => p.Status == Raldalio.Core.Enums.RepeatablePaymentStatus.Approved || p.Id == claim?.PaymentInformationId)
            // The built form's rule joins it: an archived record is not offered, nor a provider's
            // where claims are not managed here (save for the claim's own).
            .Where(form.Offers)
            .ToList();
        // This counts every unapproved record, including the claim's own payee if it is
        // unapproved. That payee is still offered above so a saved claim keeps showing who it
        // paid.
        int unapproved = _payments.Count(p => p.Status != Raldalio.Core.Enums.RepeatablePaymentStatus.Approved);
        var labels = PayeeLabels(payees);
        // A value of -1 means nothing is preselected: a new claim, or a claim whose payee id is
        // absent from the offered list. The index is valid in labels only because labels is built
        // from payees in the same order.
        int preselect = claim?.PaymentInformationId is { } pid
            ? payees.FindIndex(p => p.Id == pid) : -1;
        var payee = new SelectField(
            label: "Paid to",
            options: labels,
            value: preselect >= 0 ? labels[preselect] : null,
            required: true,
            note: null, placeholder: readOnly ? null : "The person or business being paid.");
        // NotSet is never offered. An administration-fee claim may only have the Administration
        // purpose, and every other claim may have anything but it. This keeps a claim in the pot
        // that left was taken from.
        var purposes = Enum.GetValues<Raldalio.Core.Enums.FundingPurpose>()
            .Where(p => p != Raldalio.Core.Enums.FundingPurpose.NotSet)
            .Where(administrationFee ? r => r == Raldalio.Core.Enums.FundingPurpose.Administration
                : r => r != Raldalio.Core.Enums.FundingPurpose.Administration)
            .ToList();
        var purposeLabels = purposes.Select(Raldalio.Application.DTOs.Services.FundingPurposeText.Label).ToList();
        var purpose = new SelectField(
            label: "Funding purpose",
            options: purposeLabels,
            value: claim?.FundingPurpose is { } chosen and not Raldalio.Core.Enums.FundingPurpose.NotSet
                ? Raldalio.Application.DTOs.Services.FundingPurposeText.Label(chosen)
                : null,
            required: true,
            note: null);

        // The read-only text is the stored payee name, so a claim still reads correctly if its
        // arrangement is no longer offered.
        Items.Add(new FieldRow(payee.Done(claim?.PayeeName.Or())));

        // What this picker cannot offer is a thing the client needs telling,
        // because nothing else on the form refuses it.
        if (!readOnly)
            Items.Add(new LiveNote(() => unapproved switch
            {
                0 => null,
                1 => "One payee is not offered — their payment information is not yet approved, and a claim cannot " +
                     "name a payee until a manager approves the record.",
                _ => $"{unapproved} payees are not offered — their payment information is not yet approved, and a claim " +
                     "cannot name a payee until a manager approves the record.",
            }));
        if (unapproved > 0 && !readOnly)
            Items.Add(new NoteLine(unapproved == 1
                ? "One payee is not offered — their payment information is not yet approved, and a claim cannot name a payee until a manager approves the record."
                : $"{unapproved} payees are not offered — their payment information is not yet approved, and a claim cannot name a payee until a manager approves the record."));
        Items.Add(new FieldRow(purpose.Done(
            claim == null ? "" : Raldalio.Application.DTOs.Services.FundingPurposeText.Label(claim.FundingPurpose))));

        // The payee-default prompts are left off a read-only claim, since nothing on it can be
        // saved.
        if (!readOnly)
        {
            bool? seeded = null;
            // _payments is read only once the fields are wired. Until then seeded stays null, and
            // null does not suppress the question; only true does.
            _afterWire.Add(() => seeded = _payments.Any(p => p.ManagedByPartner));
            var answered = new HashSet<int>();
            bool? saidDefault = null;

            Items.Add(new AskLine(
                () => seeded == true
                    ? null
                    : WarmPair(default, default) is { Label: { } warm, Value: { } payeeId, Purpose: { } asked }
                        ? $"Use {warm} as {_queueRow?.ForLine}'s usual funding purpose for {lineLabel}?"
                        : null,
                "Yes, make it the default", PrimaryNo,
                async () =>
                {
                    // WarmPair is re-read at the moment of answering rather than captured. The
                    // default is therefore set for whatever pair is current then, and nothing is
                    // saved if none is.
                    if (WarmPair(default, default) is { Value: { } payeeId, Purpose: { } asked })
                    {
                        await tenant.Partner.SetArrangementDefaultAsync(payeeId, asked, true);
                        // The payee held here takes it too, so the question is not asked again.
                        if (_payments?.FirstOrDefault(p => p.Id == payeeId) is { } held) (held.FundingPurpose, held.PurposeDisplay) = (asked, FundingPurposeText.Label(asked));
                    }
                },
                no: () => { }));

            Items.Add(new LiveNote(() => WarmPair(payee.Value, purpose.Selected) is { } warm && saidDefault != warm.Payee
                ? $"From now on it asks for {payee.Value} on {lineLabel}, for {purpose.Selected.Or($"no funding purpose at all (it has asked for {WarmPair(default, default)?.Label} until now)")}. " +
                  $"{_queueRow?.ForLine} is not asked, on any other line."
                : null));

            // The built form's offer stays beside it: the purpose is filled from the payee's
            // default, and a payee with no default yet is offered one (WarmPair leaves that
            // payee to it).
            var offer = new DefaultPurposeOffer { answered = new HashSet<int>(), form = form };
            _afterWire.Add(offer.ParseFundingPurposeControl);
            Items.Add(new AskLine(() => offer.Prompt(), "Yes, make it the default", PrimaryNo, offer.DoAsync, offer.Decline));
            Items.Add(new LiveNote(() => offer.Result()));
        }

        var from = new DateField("From", claim?.ClaimStartDate, true, null);
        var to = new DateField("To", claim?.ClaimEndDate, true, null);

        Items.Add(new GroupHead("Service period"));
        Items.Add(new FieldRow(
            from.Done(claim == null ? "" : Raldalio.Client.Funding.FundingText.Day(claim.ClaimStartDate)),
            to.Done(claim == null ? "" : Raldalio.Client.Funding.FundingText.Day(claim.ClaimEndDate))));

        // The amount as invoiced, inclusive of any GST. With GST unsplit the
        // stored amount is already the invoiced one.
        decimal? invoiced = claim is { GstUnsplit: false } invoicedClaim
            ? invoicedClaim.AmountExcludingGst + invoicedClaim.Gst
            : claim?.AmountExcludingGst;

        // The invoiced figure is rebuilt for display. With a split claim of 100.00 excluding GST
        // and 15.00 GST, the field shows 115.00. With GST unsplit, the stored amount is shown as
        // it is. A new claim starts empty.
        var amount = new TextField(
            "Amount as invoiced", (invoiced is { } m ? m.ToString("0.00") : null), true, null,
            "The total on the invoice, GST included if any.");

        var addressedChoices = Raldalio.Core.Funding.ClaimRoutingRules.AddressedToChoices
            .Select(a => Raldalio.Core.Funding.ClaimRoutingRules.AddressedToLabelFor(a, ReadsOwnRecord)).ToList();
        var addressedTo = new SelectField(
            label: "Addressed to",
            options: addressedChoices,
            value: claim is { InvoiceAddressedTo: not Raldalio.Core.Enums.InvoiceAddressedTo.NotSet } c
                ? Raldalio.Core.Funding.ClaimRoutingRules.AddressedToLabelFor(c.InvoiceAddressedTo, ReadsOwnRecord)
                : null,
            required: true,
            note: null, placeholder: null, true);

        // Computed from the entered amount rather than typed, so it can
        // never disagree with it.
        var deducted = new DerivedField(
            "Amount to be deducted from funding",
            () => amount.TryParse(out decimal n)
                ? Raldalio.Client.Funding.FundingText.Cents(Raldalio.Client.Funding.FundingCalc.Shown(
                    n, guessExcludesGst: true, claim?.GstUnsplit ?? false))
                : "", null, true);

        // This stays empty when the amount does not parse, or when an existing claim keeps GST
        // unsplit. In that case there is no separate portion to show.
        var gstPortion = new DerivedField(
            "GST portion",
            () => amount.TryParse(out decimal n) && claim is null or { GstUnsplit: false }
                ? Raldalio.Client.Funding.FundingText.Cents(Raldalio.Client.Funding.FundingCalc.GstPortionOf(n))
                : "", null, true);

        Items.Add(new GroupHead("Amount"));
        Items.Add(new FieldRow(amount.Done(invoiced is { } total ? Raldalio.Client.Funding.FundingText.Cents(total) : "")));
        // Both derived figures are hidden for an unsplit claim, whose stored amount already is the
        // invoiced one. The condition is read live, so it is checked on each render.
        Items.Add(new FieldRow(deducted, gstPortion)
            { When = () => claim?.GstUnsplit != true });

        var reference = new TextField("Invoice number", claim?.Reference, true, null,
            $"The number on the payee's invoice. Do not enter reference information. To add " +
                $"more, use {(ReadsOwnRecord ? "your" : "the client")} note below.");
        Items.Add(new FieldRow(reference.Done(claim?.Reference.Or())));

        // Both are cleared on every build so that a duplicate found for a previous claim cannot
        // show on this one. An edited claim leaves them null and never runs the check.
        _sameInvoice = null;
        _checkSameInvoice = null;
        if (isNew)
        {
            Items.Add(new LiveNote(() => _sameInvoice is { } found
                    ? "A claim for the same amount on the same date with this invoice number is already on this service " +
                      $"period, raised by {found.EnteredBy.Or()}."
                    : null,
                () => "bad"));
            // The built form's note stays beside it: this payee's invoice number on another of the
            // client's claims, which its check keeps apart in the form's own finding.
            Items.Add(new LiveNote(form.SameInvoiceNote, () => "bad"));
            // The check runs on demand and stores its finding in _sameInvoice, which the live note
            // above reads.
            _checkSameInvoice = async () => _sameInvoice = await FindSameInvoiceAsync(documentId, amount, reference);
            // The built check by payee and invoice number runs after it.
            var sameAmount = _checkSameInvoice;
            _checkSameInvoice = async () => { await sameAmount(); await form.CheckSameInvoiceAsync(); };
        }

        if (!readOnly)
            AddAgencyRosterItem(claim?.Id, payee, from, to,
                () => (labels.IndexOf(payee.Value) is var at and >= 0 ? payees[at].Id : (int?)null,
                    from.TryParse(out var start) ? start : (System.DateTime?)null,
                    to.TryParse(out var end) ? end : (System.DateTime?)null,
                    reference.TryParse(out string number) ? $"Invoice number {number} on the invoice." : null));

        var advance = new ToggleField("Pay in advance", claim is {} advancedClaim && advancedClaim.Status == Raldalio.Core.Enums.ServiceClaimStatus.AwaitingApproval,
            $"Tick if payment has been requested before the service period ends.");
        // Verbatim on the client note is the same exception the consent card
        // makes: what a client says about their own arrangement is evidence
        // of it.
        var note = new AreaField(ReadsOwnRecord ? "Your note" : "Client note", claim?.Notes,
            ReadsOwnRecord ? $"Your own words, kept exactly as you write them." : $"The client's own words, recorded verbatim.") { Verbatim = true };
        var adminNote = new AreaField("Administration note", claim?.AdminNotes,
            $"Staff only — the client never sees this one.");

        Items.Add(new GroupHead("Notes"));
        Items.Add(new FieldRow(advance.Done(advance.IsOn ? "Yes" : PrimaryNo))
            { When = () => claim?.Status == Raldalio.Core.Enums.ServiceClaimStatus.AwaitingApproval });
        // This warns only while Pay in advance is ticked and the entered start date is later than
        // today.
        if (!readOnly)
            Items.Add(new LiveNote(
                () => advance.IsOn && from.TryParse(out var periodStart) && periodStart > today
                    ? "The claim is raised before its period has started."
                    : null,
                () => "warn"));
        Items.Add(new FieldRow(note.Done(claim?.Notes is { Length: > 0 } n ? n : "No note was left")));
        if (ManagesClaims)
            Items.Add(new FieldRow(adminNote.Done(claim?.AdminNotes is { Length: > 0 } a ? a : "Nothing recorded by staff")));

        var bankOnInvoice = NeverOfflineField.From(
            new TextField("Bank account on the invoice", claim?.InvoiceBankAccount, false, null,
                "Leave blank if the invoice names no account."),
            typeof(Raldalio.Application.DTOs.Services.ServiceClaimListDto), "InvoiceBankAccount");
        // This marks the form as holding a bank account, alongside the field being wrapped as
        // never kept offline.
        _holdsBankAccount = true;
        Items.Add(new GroupHead("The invoice"));
        Items.Add(new FieldRow(
            addressedTo.Done(Raldalio.Core.Funding.ClaimRoutingRules.AddressedToLabelFor(
                claim?.InvoiceAddressedTo ?? Raldalio.Core.Enums.InvoiceAddressedTo.NotSet, ReadsOwnRecord))));
        Items.Add(new FieldRow(bankOnInvoice.Done(claim?.InvoiceBankAccount is { Length: > 0 } b ? b : "None named on the invoice")));

        // Only a new claim is warned, since an invoice number that matches the administration
        // hints changes which pot it pays from.
        if (isNew)
            Items.Add(new LiveNote(() => reference.TryParse(out string r)
                && Raldalio.Client.Funding.FundingCalc.NamesAnAdministrationInvoice(r, tenant.AdminFee.ReferenceHints)
                    ? "This invoice number names an administration invoice, so it reads as one and pays " +
                       "out of that pot, not the service pot it is dated into. Check the number is right."
                    : null, () => "bad"));
        // The built form's reading of the number against the people it could name stays too.
        if (isNew)
            Items.Add(new LiveNote(form.ReferenceNote, () => "bad"));

        var invoices = AddFilesItem(claim?.Id, ClaimEntity, ClaimInvoiceCategory, Raldalio.Core.Funding.ClaimRules.FileTypes, "Invoices",
            readOnly
                ? "Nothing attached. The declaration says a copy of every invoice is uploaded, so an unattached claim is a finding rather than a blank field."
                : "Nothing is attached yet. An invoice or receipt is required — the declaration below undertakes that a copy of every one this claim covers is uploaded.",
            "Attach an invoice or receipt", readOnly, null, false,
            "If you have supporting documents relating to this claim, they can be uploaded here too.");
        // Staff who manage claims do not keep stored files. Everyone else does.
        invoices.KeepsStored = !ManagesClaims;
        var proof = AddFilesItem(claim?.Id, ClaimEntity, ClaimProofCategory, Raldalio.Core.Funding.ClaimRules.FileTypes, "Proof of payment",
            Raldalio.Client.Profile.ClientFundingRules.ProofOfPaymentNote(ReadsOwnRecord),
            "Attach proof of payment", readOnly, () => !advance.IsOn, false, null);
        proof.KeepsStored = !ManagesClaims;

        var claimStatus = new DerivedField("Status", () => ClaimStatusText(claim), null, true);
        Items.Add(new GroupHead("Status"));
        Items.Add(new FieldRow(claimStatus));

        // The footnote is read lazily so it reflects the amount as entered.
        if (isNew)
            _footnoteRead = () => ClaimFootnote(doc, amount);

        if (isNew)
            AddClaimPrefillBlock(purpose, purposeLabels, payee, ClaimInvoiceImport.Payees(payees), labels,
                from, to, amount, reference, addressedTo, bankOnInvoice, payees.Select(p => p.Id).ToList());

        if (claim != null)
        {
            Items.Add(new GroupHead("Who handled it"));
            Items.Add(new FieldRow(new LockedField("Entered",
                Handled(claim.AutoGenerated ? "Raised by a schedule" : claim.EnteredByName, claim.Date))));
            Items.Add(new FieldRow(new LockedField("Processed",
                claim.DateProcessed is { } processed ? Handled(claim.ProcessedByName, processed) : "Not yet processed")));
            Items.Add(new FieldRow(new LockedField("Paid",
                claim.DatePaid is { } paid ? Handled(claim.PaidByName, paid) : "Not yet paid")));
        }

        // A new claim records the acknowledgement on save. An existing one shows the entry date of
        // the claim.
        Items.Add(new DeclarationBlock(isNew
            ? "Adding this claim records the acknowledgement against your login and today's date."
            : $"Acknowledged when the claim was entered, {Stamp(claim.Date)}.", !isNew));

        (form.payees, form.payee, form.purposes, form.purpose, form.from, form.to, form.amount, form.reference)
            = (payees, payee, purposes, purpose, from, to, amount, reference);
        (form.addressedTo, form.bankOnInvoice, form.advance, form.note, form.adminNote, form.invoices, form.proof)
            = (addressedTo, bankOnInvoice, advance, note, adminNote, invoices, proof);

        // A read-only claim saves nothing and reports no error, so Save only closes the form.
        if (readOnly)
        {
            form.LockDone(Items);
            _savesWithoutEdits = true;
            _commit = () => Task.FromResult<string>(null);
            return true;
        }

        // Refusal, money and sheet checks are closures over the live fields, so they judge the
        // values at save time. Sheet checks run only for a new claim.
        _refuse = () => ClaimRefusal(claim, left, payee, purpose, from, to, amount, reference);
        _moneyCheck = () => ClaimMoneyCheck(claim, left, amount);
        _sheetChecks = !isNew ? null : () => ClaimSheetChecksAsync(doc, payees, payee, from, to, amount);
        WrapAgencySheetChecks();
        _commit = () => SaveClaimAsync(documentId, claim, payees, payee, purpose, from, to, amount, reference,
            addressedTo, bankOnInvoice, advance, note, adminNote, invoices, proof);
        return true;

        // The readings, checks and save above, in the form this builder calls them: each is the
        // claim form's own (its ClaimFormScope, ProfileEditor.ClaimChecks.cs and ProfileEditor.ClaimSave.cs), which holds the same fields.
        string ClaimStatusText(Raldalio.Application.DTOs.Services.ServiceClaimListDto shown) => form.Status();
        string ClaimFootnote(Raldalio.Application.DTOs.Services.ServiceDocumentClaimsDto against, TextField typed) => form.Footnote();
        string ClaimRefusal(Raldalio.Application.DTOs.Services.ServiceClaimListDto edited, decimal remaining,
            SelectField paidTo, SelectField purposeField, DateField start, DateField end, TextField typed, TextField number)
            => form.Refusal();
        MoneyCheck ClaimMoneyCheck(Raldalio.Application.DTOs.Services.ServiceClaimListDto edited, decimal remaining, TextField typed)
            => form.Check();
        Task<IReadOnlyList<QueueCheck>> ClaimSheetChecksAsync(Raldalio.Application.DTOs.Services.ServiceDocumentClaimsDto against,
            List<Raldalio.Application.DTOs.Services.PaymentArrangementDto> offered, SelectField paidTo, DateField start, DateField end,
            TextField typed) => form.SheetChecksAsync();
        Task<string> SaveClaimAsync(int id, Raldalio.Application.DTOs.Services.ServiceClaimListDto edited,
            List<Raldalio.Application.DTOs.Services.PaymentArrangementDto> offered, SelectField paidTo, SelectField purposeField,
            DateField start, DateField end, TextField typed, TextField number, SelectField addressed, EditField bank,
            ToggleField inAdvance, AreaField clientNote, AreaField staffNote, FilesField invoiceFiles, FilesField proofFiles)
            => form.DoSaveAsync();
    }

    /// <summary>The claim form open now (its ClaimFormScope), which <see cref="WarmPair"/> reads.</summary>
    ClaimFormScope _openClaim;

    /// <summary>
    /// A claim already on this service period (the document's claims, as the server holds them now)
    /// for the amount as typed, with its From date on the form's From date and the typed invoice
    /// number. Null while the amount, the date or the number does not read, and where there is none.
    /// </summary>
    async Task<SameInvoiceFinding> FindSameInvoiceAsync(int documentId, TextField amount, TextField reference)
    {
        if (!TryDecimal(amount.Value, out decimal total) || amount.Value.Trim().Length == 0) return null;
        if (_openClaim?.from is not { } from || !from.TryParse(out System.DateTime? start) || start is not { } on) return null;
        return await ClaimInvoiceImport.FindSameInvoiceAsync(_apiClient, documentId, total, on, reference.Value);
    }

    /// <summary>The organisation's terms and calls the claim form reads; it is drawn again once
    /// they are in.</summary>
    Raldalio.Client.Funding.TenantApi tenant => _tenant ??= new(_apiClient, () => Changed?.Invoke());
    Raldalio.Client.Funding.TenantApi _tenant;

    /// <summary>
    /// A payee and a funding purpose the usual-purpose question is about: Label names the purpose,
    /// Value is the payee's arrangement, Purpose the purpose, and Payee whether a payee is named.
    /// </summary>
    sealed record WarmPairing(string Label, int? Value, Raldalio.Core.Enums.FundingPurpose? Purpose, bool Payee);

    /// <summary>
    /// The payee and the funding purpose named by their labels on the open claim form (the ones
    /// picked, where a label is not given), when that purpose would change the payee's usual one.
    /// Null while no payee is named, where the purpose already is the usual one, and for a payee
    /// with no usual purpose yet, whom the offer to make one (DefaultPurposeOffer) asks about.
    /// </summary>
    WarmPairing WarmPair(string payeeLabel, string purposeLabel)
    {
        if (_openClaim is not { payees: { } payees, purposes: { } purposes } form) return null;
        int at = payeeLabel is null ? form.payee.SelectedIndex : form.payee.Options.ToList().IndexOf(payeeLabel);
        if (at < 0 || at >= payees.Count) return null;
        var paidTo = payees[at];
        if (paidTo.FundingPurpose == Raldalio.Core.Enums.FundingPurpose.None) return null;
        int which = purposeLabel is null ? form.purpose.SelectedIndex : form.purpose.Options.ToList().IndexOf(purposeLabel);
        Raldalio.Core.Enums.FundingPurpose? purpose = which >= 0 && which < purposes.Count ? purposes[which] : null;
        if (purpose == paidTo.FundingPurpose) return null;
        return new WarmPairing(purpose is { } named ? Raldalio.Application.DTOs.Services.FundingPurposeText.Label(named) : null,
            paidTo.Id, purpose, true);
    }

    static string Handled(string name, System.DateTime when) =>
        name.Or() + " · " + (when.Year > 1900 ? Stamp(when) : "date not recorded");

    static string Stamp(System.DateTime when) => Raldalio.Client.Funding.FundingText.Stamp(when);

    /// <summary>
    /// The approved arrangements as the short labels the picker offers.
    ///
    /// A payee with two arrangements is offered once for each, so the
    /// purpose has to be carried in the label.
    /// </summary>
    static List<string> PayeeLabels(IReadOnlyList<Raldalio.Application.DTOs.Services.PaymentArrangementDto> payees)
    {
        var counts = payees.GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.Count());
        // A name that appears more than once carries its purpose, so the entries stay
        // distinguishable. For example, two arrangements named A give "A · purpose" each, while a
        // single B stays plain "B". An empty list gives an empty picker.
        return payees.Select(p => counts[p.Name] > 1 ? $"{p.Name} · {p.PurposeDisplay}" : p.Name).ToList();
    }
}
