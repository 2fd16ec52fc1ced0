using Raldalio.Application;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Another copy of the payment information form, built from PaymentFormScope (ProfileEditor.28.cs, .29.cs): it
/// refuses, saves and checks the bank through the scope. BuildPaymentForm of ProfileEditor.11.cs, the first commit's,
/// is the one opened, with the scope's rules joined into it.
/// </summary>
public sealed partial class ProfileEditor
{
    private bool BuildPaymentFormByScope(UserDetailDto user, PaymentArrangementDto record)
    {
        // Without a service client there is nothing to pay against, so the form is not built and
        // the caller gets false.
        if (_serviceClientId == 0) return false;
        var isNew = record == null;
        var clientName = user.ShownName();
        var today = DateTime.Today;
        MarkAdd(isNew);

        if (isNew)
        {
            SaveLabel = "Add this record";
        }
        SetHead("Payment information", isNew ? "How one payee is paid for this client." : $"{record.Name} · {record.PurposeDisplay}");

        // The form's state, which the checks, the save and the lookup's callbacks read again.
        var scope = new PaymentFormScope { editor = this, user = user, record = record, isNew = isNew, today = today, clientName = clientName };
        PayeeLookupField lookup = null;
        if (isNew)
        {
            lookup = new PayeeLookupField(scope.SearchPayeesAsync, _serviceClientId, clientName,
                CanManageFunding ? id => rnb.GetPayeeAsync(_serviceClientId, id) : null)
            {
                CanCreate = CanAddContractors,
                Changed = scope.NotifyChanged,
                OpenExisting = scope.OpenExisting,
                BringBack = CanManageFunding ? id => scope.BringBackAsync(id) : null,
                ModeChanged = Edited,
                // Restart keeps the seed and opens the add form again, from the start.
                Restart = scope.StartAdding,
            };
            // The seed is used once and then set back to Unchosen, so the next add form opens with
            // no payee chosen.
            lookup.Seed(_payeeRouteSeed);
            _payeeRouteSeed = PayeeRoute.Unchosen;
            Items.Add(new FieldRow(lookup));
        }
        else
        {
            Items.Add(new FieldRow(new LockedField("Payee", record.Name,
                "Claims are paid against this record. Archive it and add another to change the payee.")));
        }

        // These are functions, not values, so every row's When is worked out again on each render
        // and follows the current lookup choice. When editing there is no lookup, so the route
        // comes from the stored record.
        Func<PayeeRoute> route = () => lookup?.Route ?? RouteOf(record);
        Func<bool> chosen = () => route() != PayeeRoute.Unchosen;
        Func<PayeeMode> mode = () => lookup?.Mode ?? default;
        Func<bool> isSelf = () => route() == PayeeRoute.Reimbursement;
        Func<bool> isBureau = () => route() == PayeeRoute.PayrollBureau;
        Func<bool> isContractor = () => route() == PayeeRoute.Pays;
        // Counts as creating when the lookup is in New mode.
        Func<bool> creating = () => chosen() && lookup != null && mode() == PayeeMode.New;
        Func<bool> isMatch = () => chosen() && lookup != null && mode() == PayeeMode.Match && lookup.Picked != null;
        // A payroll bureau gets a rate when it is new or already linked to a contractor record. An
        // existing bureau record with no PayeeContractorId shows no rate.
        Func<bool> rated = () => chosen() && (!isBureau() || isNew || record.ContractorId > 0);
        Func<bool> invoiceable = () => chosen() && !isBureau();
        // Withholding applies only on the Pays route. The lookup's Pays flag decides it for a new
        // record, and the stored record's support-worker check decides it when editing. A null
        // from either counts as false.
        Func<bool> withholds = () => route() == PayeeRoute.Pays && (lookup is not null ? lookup.FoundIsPerson == true : record?.PayeeKind == PayeeKind.Person);

        var party = isNew ? NewPartyFields(lookup, creating) : null;

        // An existing record falls back to the stored form of its name when it has no own name.
        var description = new TextField("Description", record != null ? record.OwnName ?? Raldalio.Core.Funding.PaymentTypeRules.StoredName(record.Name) : null, help: "Only needed for a second account — what this one is for.");
        var selfType = new SelectField("Type",
            SelfTypes.Select(Raldalio.Core.Funding.PaymentTypeRules.Label).ToList(),
            Raldalio.Core.Funding.PaymentTypeRules.Label(record != null && SelfTypes.Contains(record.Type) ? record.Type : PaymentInformationType.Directly),
            required: true,
            hint: "The main account expenses paid for are reimbursed into. One per client.", modeGated: true);
        var bureauType = new LockedField("Type", Raldalio.Core.Funding.PaymentTypeRules.Label(PaymentInformationType.PayrollBureau));
        var bureauPurpose = new LockedField("Type", "Payroll bureau account");
        var purposes = Enum.GetValues<FundingPurpose>().Where(p => p != FundingPurpose.NotSet).ToList();
        var purpose = new SelectField("Funding purpose",
            purposes.Select(Raldalio.Application.DTOs.Services.FundingPurposeText.Label).ToList(),
            record != null && record.FundingPurpose != FundingPurpose.NotSet
                ? Raldalio.Application.DTOs.Services.FundingPurposeText.Label(record.FundingPurpose)
                : null,
            required: true,
            hint: "Prefills the purpose on a claim paid to this payee.", modeGated: false);
        var bureauHint = new LockedField("Funding purpose",
            Raldalio.Application.DTOs.Services.FundingPurposeText.Label(FundingPurpose.BureauPaymentFee),
            "What a payroll bureau is paid for. It is the only purpose this type takes.");
        var state = new SelectField("State", new[] { "Active", "Archived" },
            record?.IsArchived == true ? "Archived" : "Active",
            hint: "An archived payee is not offered on a new claim. Claims already paid to them stay where they are.",
            modeGated: true);
        var statusRow = new LockedField("Status", record == null ? string.Empty : PaymentStatusLine(record));
        var stateRow = new LockedField("State", record?.IsArchived == true ? "Archived" : "Active");

        Items.Add(new GroupHead("Arrangement", When: chosen));
        Items.Add(new FieldRow(description, When: isSelf));
        Items.Add(new FieldRow(selfType, When: isSelf));
        // Shown only for an existing self record.
        Items.Add(new FieldRow(bureauType, When: () => isSelf() && !isNew));
        Items.Add(new FieldRow(bureauPurpose, When: isBureau));
        // Every route but a bureau's is saved with a purpose (the bureau's is fixed), so it is asked of each.
        Items.Add(new FieldRow(purpose, When: () => chosen() && !isBureau()));
        Items.Add(new FieldRow(bureauHint, When: isBureau));
        if (!isNew)
        {
            // Only staff who manage funding can change the state. Everyone else sees it read-only.
            Items.Add(new FieldRow(statusRow, CanManageFunding ? state : stateRow));
        }

        // A zero or negative rate shows as empty, which means pay as claimed.
        var rate = new TextField("Rate", record != null && record.Rate > 0 ? record.Rate.ToString("0.00") : null, help: "Leave empty to pay as claimed.");
        var frequency = new SelectField("Frequency", PayFrequencies.Select(FrequencyLabel).ToList(), FrequencyLabel(record?.Frequency ?? Frequency.NotSet), modeGated: true);
        Items.Add(new GroupHead("Rate", When: rated));
        Items.Add(new FieldRow(rate, frequency, When: rated));

        var ownBehalf = ViewerUserId is { } v && user.Id == v;
        var direct = new SelectField("Paid direct", new[] { "Yes", PrimaryNo },
            record == null || record.PayDirect ? "Yes" : PrimaryNo,
            hint: Raldalio.Client.Profile.ClientFundingRules.PaidDirectHint(ownBehalf), modeGated: true);
        var directRead = new LockedField("Paid direct",
            Raldalio.Client.Profile.ClientFundingRules.PaidDirectRead(record == null || record.PayDirect, ownBehalf));

        var gstClaimed = new SelectField("GST claimed", new[] { PrimaryNo, "Yes" },
            record?.GSTRegistered == true ? "Yes" : PrimaryNo,
            hint: "A manager asks Finance from the Review tab; they answer it there.",
            modeGated: true);
        Func<bool> showGst = () => chosen() && isContractor();
        Func<bool> showDirect = () => chosen() && !isContractor();
        var directPrint = () => direct;
        // The direct and GST pair shows for a contractor route or for any existing record. A new
        // non-contractor record gets Paid direct alone on the next row.
        Items.Add(new FieldRow(directPrint(), gstClaimed, When: () => showGst() || !isNew));
        Items.Add(new FieldRow(directPrint(), null, When: () => isNew && showDirect()));
        Items.Add(new FieldRow(gstClaimed, null, When: () => !isNew && isContractor()));

        var accountName = NeverOfflineField.From(
            new TextField("Account name", record?.BankAccountName, required: true,
                help: route() == PayeeRoute.Reimbursement ? "Whoever the account belongs to — often a parent's rather than the client's." : null),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.BankAccountName));
        var account = new BankAccountField("Bank account", record?.BankAccount, required: true);
        var particulars = new TextField("Particulars", record?.Particulars ?? Raldalio.Client.Funding.PayeeRouteRules.ClientParticulars(user.FirstName, user.LastName),
            help: "What the payee sees on their bank statement.");

        var code = new TextField("Code", record?.Code);
        var reference = new TextField("Reference", record?.Reference);

        var invoiceAsReference = new SelectField("Use the invoice number as the reference", new[] { PrimaryNo, "Yes" },
            record?.UseInvoiceNumberAsReference == true ? "Yes" : PrimaryNo,
            hint: "Yes means a claim’s Reference field is the invoice number and nothing else goes in it.",
            modeGated: false);
        Func<bool> invref = () => invoiceAsReference.Value == "Yes";
        var invrefRead = new LockedField("Reference", "Each claim's invoice number");

        var phoned = new ToggleField("Confirmed by phone with the payee", false,
            "You phoned them on the number already on their record and they confirmed this change. The reviewer sees it in your name.");
        // Only an existing record can have its bank account changing. A new record never asks for
        // the phone confirmation.
        Func<bool> bankChanging = scope.BankDetailsChanged;
        // Phone confirmation is asked only for a contractor or company route when the bank account
        // of an existing record is being changed.
        var asksPhone = new Func<bool>(() => route() is PayeeRoute.Contractor or PayeeRoute.Company && isNew == false && bankChanging());

        Items.Add(new GroupHead("Bank account", When: chosen));
        // The warning only appears once the record has been approved, because that is when a bank
        // change sends it back for review.
        if (record is { ReviewStatus: PaymentReviewStatus.Approved })
        {
            Items.Add(new NoteLine(Raldalio.Core.Funding.PaymentReviewRules.BankChangeNoteFor(ApprovesPayeesOnEntry), "warn"));
        }

        Items.Add(new FieldRow(accountName, When: chosen));
        Items.Add(new FieldRow(account, particulars, When: chosen));
        Items.Add(new FieldRow(phoned, When: asksPhone));

        // Only one of these two rows shows. With invoice-as-reference set, the Reference box is
        // replaced by a read-only line.
        Items.Add(new FieldRow(code, reference, When: () => !invref()));
        Items.Add(new FieldRow(code, invrefRead, When: invref));
        Items.Add(new FieldRow(invoiceAsReference, When: invoiceable));
        Items.Add(new NoteLine("Set above, this overrides the Reference on the bank account — every payment to this payee carries its own claim's invoice number instead.", When: invref));

        // A new record is offered only the first two rules. "No further review" is kept only for
        // existing records; on a new record the initial value falls back to "Every claim".
        IReadOnlyList<string> UntilApproved = ["Every claim", "Claims over a limit", "No further review"];
        IReadOnlyList<string> RecordedApproved = ["Every claim", "Claims over a limit"];
        var reviewRule = new SelectField("Review",
            isNew ? RecordedApproved : UntilApproved,
            record?.ReviewRule switch { ClaimReviewRule.AboveLimit => "Claims over a limit", ClaimReviewRule.NoFurtherReview when !isNew => "No further review", _ => "Every claim" },
            hint: isNew ? Raldalio.Core.Funding.PaymentReviewRules.NewReviewRuleHint(ApprovesPayeesOnEntry) : null,
            modeGated: true);
        var reviewLimit = new TextField("Limit", record?.ReviewLimit is { } lim ? lim.ToString("0.##") : null,
            required: true, help: "Total per period before a claim is held for review. Splitting an invoice does not get under it.");
        IReadOnlyList<string> AnchoredWeeks = ["Week", "Fortnight", "Month"];
        var reviewPeriod = new SelectField("Per", AnchoredWeeks,
            record?.ReviewPeriod switch { ClaimReviewPeriod.Week => "Week", ClaimReviewPeriod.Month => "Month", _ => "Fortnight" },
            modeGated: true);
        // Self reimbursement never has a claim review section.
        Func<bool> setsReview = () => chosen() && !isSelf();
        Func<bool> overLimit = () => setsReview() && reviewRule.Value == "Claims over a limit";
        Items.Add(new GroupHead("Claim review", When: setsReview));
        Items.Add(new FieldRow(reviewRule, When: setsReview));
        Items.Add(new FieldRow(reviewLimit, reviewPeriod, When: overLimit));
        if (record is { ReviewStatus: PaymentReviewStatus.Approved })
        {
            Items.Add(new NoteLine(Raldalio.Core.Funding.PaymentReviewRules.ReviewRuleChangeNoteFor(ApprovesPayeesOnEntry), When: setsReview));
        }

        var payIrd = NeverOfflineField.From(
            new SelectField("Split payment for tax", new[] { PrimaryNo, "Yes" }, record?.PayIRD == true ? "Yes" : PrimaryNo,
                hint: "Part of each invoice is paid to IRD on the contractor’s behalf, the rest to them.", modeGated: true),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.PayIRD));
        // A zero percentage shows as empty, so the required field has to be filled again.
        var percentage = NeverOfflineField.From(
            new TextField("Portion to IRD", record is { IRDPercentage: > 0 } ir ? ir.IRDPercentage.ToString("0.##") : null,
                required: true, help: "Percentage of each invoice."),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.IRDPercentage));
        var irdParticulars = new DerivedField("IRD particulars",
            () => $"{user.FirstName} {user.LastName} — {PrintedOrNotRecorded(HolderOf(user.IRDNumber))}",
            "The contractor's IRD number — what credits the payment to them.", true);
        var irdCode = new DerivedField("IRD code",
            scope.TaxCode,
            "Income tax, and the financial year this payment falls in. It rolls over on 1 April.", true);
        // The split is shown for a bureau or a withholding contractor, and only once the tax split
        // is set to Yes.
        Func<bool> splitting = () => (isBureau() || withholds()) && payIrd.Value == "Yes";
        Items.Add(new GroupHead("Tax payment to IRD", When: withholds));
        Items.Add(new FieldRow(payIrd, When: withholds));
        Items.Add(new FieldRow(percentage, irdParticulars, When: splitting));
        Items.Add(new FieldRow(irdCode, When: splitting));

        // True only while adding, which limits the reviewer note to new records.
        Func<bool> documentsOnTheRecord = () => isNew;
        // Staff who cannot manage funding must attach the documents before a new record can be
        // added.
        var attachNow = isNew && !CanManageFunding;
        var onboarding = attachNow ? "Needed to add it" : OutcomesBeforeApproval;

        Items.Add(new GroupHead("Documents", When: isSelf));
        Items.Add(new NoteLine($"{onboarding}: proof of the bank account — a statement header or a deposit slip showing the account name and number.", When: isSelf));
        Items.Add(new GroupHead("Contractor documents", When: isContractor));
        Items.Add(new NoteLine($"{onboarding}: proof of the bank account and their first invoice, and for an independent contractor the signed support worker declaration. Later invoices go on the claim they belong to.", When: isContractor));
        var bankProof = AddFilesItem(record?.Id, PaymentEntity, "PayeeBankProof", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "Bank proof", "A statement header or deposit slip showing the account name and number.",
            "Attach proof of the bank account", when: chosen);
        var firstInvoice = AddFilesItem(record?.Id, PaymentEntity, "PayeeFirstInvoice", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "First invoice", "Their first invoice, addressed to the client.",
            "Attach their first invoice", when: isContractor);
        var declaration = AddFilesItem(record?.Id, PaymentEntity, "PayeeDeclaration", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "Support worker declaration", "The signed declaration that they are permitted to work in NZ as a contractor.",
            "Attach the signed support worker declaration", when: withholds);
        var agreements = AddFilesItem(record?.Id, PaymentEntity, PaymentAgreementCategory, Raldalio.Core.Funding.ClaimRules.FileTypes,
            isNew ? "Agreements and other documents" : "Files",
            "Nothing attached. The agreement with this payee for this client goes here.",
            "Attach an agreement or other document", when: isContractor);
        // Without funding rights, stored files are kept and cannot be removed here.
        foreach (var f in new[] { bankProof, firstInvoice, declaration, agreements })
        {
            f.KeepsStored = !CanManageFunding;
        }

        // Prefill applies only to a new payee that is linked to an existing record.
        Func<bool> prefilled = () => chosen() && lookup is { Mode: PayeeMode.New, Picked: not null };
        var submitNote = new AreaField("Note to the reviewer", record?.SubmitNote,
            help: "Printed on the review as written — why this payee, what the first claim is for.");
        Func<bool> saysWhy = () => documentsOnTheRecord() && prefilled();
        Items.Add(new GroupHead("For the review", When: saysWhy));
        Items.Add(new FieldRow(submitNote, When: saysWhy));
        Func<string> companyName = () => chosen() ? scope.PayeeName() : null;
        Func<string> irdOfRecord = () => chosen() ? scope.PayeeIrdPrint() : null;
        Func<string> phone = () => chosen() ? scope.PayeeMobile() : null;
        Func<string> email = () => chosen() ? scope.PayeeEmail() : null;
        Func<string> policeCheck = () => chosen() ? scope.PayeePoliceCheck() : null;
        Func<bool> prefillShown = () => chosen() && prefilled();
        Items.Add(new GroupHead("From their own record", When: prefillShown));
        Items.Add(new FieldRow(new DerivedField("Company or name", companyName), When: prefillShown));
        Items.Add(new FieldRow(new DerivedField("IRD number", irdOfRecord), When: prefillShown));
        Items.Add(new FieldRow(new DerivedField("Mobile", phone), new DerivedField("Email", email), When: isMatch));
        Items.Add(new FieldRow(new DerivedField("Police check", policeCheck), When: isMatch));

        if (isNew)
        {
            AddPayeePrefillBlock(new PayeeForm(lookup, party, accountName, account), prefillShown);
        }

        Func<int?> payeeId = scope.PayeeId;
        Func<PaymentInformationType> chosenType = scope.ChosenType;
        Func<bool> anotherDefault = scope.HasOtherDefault;

        (scope.lookup, scope.chosen, scope.route, scope.mode, scope.isSelf, scope.isBureau, scope.isContractor, scope.creating)
            = (lookup, chosen, route, mode, isSelf, isBureau, isContractor, creating);
        (scope.isMatch, scope.rated, scope.invoiceable, scope.withholds, scope.party, scope.description, scope.selfType, scope.purposes)
            = (isMatch, rated, invoiceable, withholds, party, description, selfType, purposes);
        (scope.purpose, scope.state, scope.rate, scope.frequency, scope.direct, scope.directRead, scope.gstClaimed, scope.showGst)
            = (purpose, state, rate, frequency, direct, directRead, gstClaimed, showGst);
        (scope.showDirect, scope.accountName, scope.account, scope.particulars, scope.code, scope.reference, scope.invoiceAsReference, scope.invref)
            = (showDirect, accountName, account, particulars, code, reference, invoiceAsReference, invref);
        (scope.phoned, scope.bankChanging, scope.asksPhone, scope.reviewRule, scope.reviewLimit, scope.reviewPeriod, scope.setsReview, scope.overLimit)
            = (phoned, bankChanging, asksPhone, reviewRule, reviewLimit, reviewPeriod, setsReview, overLimit);
        (scope.payIrd, scope.percentage, scope.splitting, scope.attachNow, scope.bankProof, scope.firstInvoice, scope.declaration, scope.submitNote)
            = (payIrd, percentage, splitting, attachNow, bankProof, firstInvoice, declaration, submitNote);
        (scope.payeeId, scope.chosenType, scope.anotherDefault) = (payeeId, chosenType, anotherDefault);

        _addStatus = scope.SaveLine;
        _refuse = scope.Refusal;
        // Can be pressed again after a failure: the payee is added once, and a later press goes
        // straight on to the attachments.
        _commit = scope.SaveAsync;
        _moneyCheck = scope.BankCheck;
        return true;
    }}
