/*
 * Builds the profile editor's payment form, for a new payee or a stored payment arrangement, along
 * with forms to view, add and delete a person's documents and to open planned purchases.
 * BuildPaymentForm adds rows to Items, each shown while its condition delegate holds. It copies
 * those fields and conditions into a PaymentFormScope, then sets _refuse, _commit, _addStatus and
 * _moneyCheck. Several of these delegates are set twice: the second one wraps or replaces the
 * first, so the scope's checks and saves run with the local ones. The document forms look rows up
 * in the list given to SetPersonDocuments, and the planned forms in the list given to
 * SetPlannedPurchases.
 */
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

public sealed partial class ProfileEditor
{
    /// <summary>
    /// Lays out the payment form for one client and returns false only when no service client is
    /// set. It adds rows gated by condition delegates that read the lookup or the stored record
    /// each time they are asked. A null record means a new payee is being added. The scope gets
    /// every field and condition, and the commit, refusal, status and money-check delegates are
    /// wired to it.
    /// </summary>
    private bool BuildPaymentForm(UserDetailDto user, PaymentArrangementDto record)
    {
        // Zero means no service client is open, and every payee call below needs one.
        if (_serviceClientId == 0) return false;
        var isNew = record == null;
        var clientName = user.ShownName();
        var today = DateTime.Today;
        // The form is marked as adding exactly when there is no stored record.
        MarkAdd(isNew);

        if (isNew)
        {
            SaveLabel = "Add this record";
        }
        // The subtitle for a stored record reads its name and purpose, which are only read when
        // record is not null.
        SetHead("Payment information", isNew ? "How one payee is paid for this client." : $"{record.Name} · {record.PurposeDisplay}");

        // The form's state, which the checks, the save and the lookup's callbacks read again.
        var scope = new PaymentFormScope { editor = this, user = user, record = record, isNew = isNew, today = today, clientName = clientName };
        // The lookup's callbacks and the restart go through the scope, which holds the form's state.
        void LookupChanged() => scope.NotifyChanged();
        void OpenPayment(int contractorId) => scope.OpenExisting(contractorId);
        // Opening the add form again marks it edited when a route was seeded.
        void OpenAdd() => scope.StartAdding(_payeeRouteSeed);
        PayeeLookupField lookup = null;
        if (isNew)
        {
            // Payee search always runs against this client. The single-payee fetch is passed only
            // to users who can manage funding; otherwise it is null.
            lookup = new PayeeLookupField(term => _apiClient.SearchPayeesAsync(_serviceClientId, term), _serviceClientId, clientName,
                CanManageFunding ? id => _apiClient.GetPayeeAsync(_serviceClientId, id) : null)
            {
                CanCreate = CanAddContractors,
                Changed = () => LookupChanged(),
                OpenExisting = id => OpenPayment(id),
                BringBack = CanManageFunding ? id => _apiClient.ReinstateFundingPayeeAsync(id) : null,
                ModeChanged = Edited,
                Restart = seed =>
                {
                    // The seed is stored before OpenAdd runs, because OpenAdd hands
                    // _payeeRouteSeed to the scope's StartAdding. The editor's rows, group count,
                    // kind, mode and failure line are then cleared so the form draws again from
                    // nothing.
                    _payeeRouteSeed = seed;
                    Items.Clear();
                    GroupCount = 0;
                    FormKind = FormKinds.View;
                    Mode = null;
                    Err = null;
                    OpenAdd();
                }
            };
            // Bringing one back also reopens it restored and shows a failure on the form, as the
            // scope does, so the scope's way is the one used.
            if (lookup.BringBack is not null) lookup.BringBack = scope.BringBackAsync;
            // The seed is used once and then cleared to Unchosen, so a later add form starts with
            // nothing chosen unless Restart sets a seed again.
            lookup.Seed(_payeeRouteSeed);
            _payeeRouteSeed = PayeeRoute.Unchosen;
            Items.Add(new FieldRow(lookup));
        }
        else
        {
            // A stored record's payee cannot be swapped here, so it is shown locked.
            Items.Add(new FieldRow(new LockedField("Payee", record.Name,
                "Claims are paid against this record. Archive it and add another to change the payee.")));
        }

        // For a new payee the route comes from the lookup; for a stored record RouteOf derives it
        // from the record's flags and payee kind.
        Func<PayeeRoute> route = () => lookup?.Route ?? RouteOf(record);
        Func<bool> chosen = () => route() != PayeeRoute.Unchosen;
        Func<PayeeMode> mode = () => lookup?.Mode ?? default;
        Func<bool> isSelf = () => route() == PayeeRoute.Reimbursement;
        Func<bool> isBureau = () => route() == PayeeRoute.PayrollBureau;
        Func<bool> isContractor = () => route() == PayeeRoute.Pays;
        // Creating holds when the lookup is set to a new payee, or, with no lookup, when the
        // stored record is embedded.
        Func<bool> creating = () => chosen() && ((lookup != null && mode() == PayeeMode.New) || (record is { IsEmbedded: true } && lookup == null));
        Func<bool> isMatch = () => chosen() && lookup != null && mode() == PayeeMode.Existing && lookup.Selected != null;
        // A payroll bureau only gets a rate when it is new or its stored record names a payee
        // contractor; every other chosen route always gets one.
        Func<bool> rated = () => chosen() && (!isBureau() || isNew || record.PayeeContractorId != null);
        Func<bool> invoiceable = () => chosen() && !isBureau();
        // Withholding applies only on the Pays route. The lookup's Pays flag is used when there is
        // a lookup, and otherwise the stored record's Gender.IsSupportWorker(); a null from either
        // counts as false.
        Func<bool> withholds = () => route() == PayeeRoute.Pays && (lookup?.Pays ?? record?.Gender.IsSupportWorker()) == true;

        // Party fields exist only when adding. Later code that reads party relies on isNew.
        var party = isNew ? NewPartyFields(lookup, creating) : null;

        // A stored record without its own name falls back to StoredName of its full name.
        var description = new TextField("Description", record != null ? record.OwnName ?? Raldalio.Core.Funding.PaymentTypeRules.StoredName(record.Name) : null, help: "Only needed for a second account — what this one is for.");
        // A stored type outside SelfTypes, or no record, starts the selection at Directly.
        var selfType = new SelectField("Type",
            SelfTypes.Select(Raldalio.Core.Funding.PaymentTypeRules.Label).ToList(),
            Raldalio.Core.Funding.PaymentTypeRules.Label(record != null && SelfTypes.Contains(record.Type) ? record.Type : PaymentInformationType.Directly),
            required: true,
            help: "The main account expenses paid for are reimbursed into. One per client.", modeGated: true);
        // bureauType and bureauPurpose are both locked fields labelled "Type". Their rows'
        // conditions let bureauPurpose show for any bureau and bureauType only for a stored one.
        var bureauType = new LockedField("Type", Raldalio.Core.Funding.PaymentTypeRules.Label(PaymentInformationType.PayrollBureau));
        var bureauPurpose = new LockedField("Type", "Payroll bureau account");
        // NotSet is left out of the choices, and a record with NotSet opens with no value, so the
        // required field must be picked before saving.
        var purposes = Enum.GetValues<FundingPurpose>().Where(p => p != FundingPurpose.NotSet).ToList();
        var purpose = new SelectField("Funding purpose",
            purposes.Select(Raldalio.Application.DTOs.Services.FundingPurposeText.Label).ToList(),
            record != null && record.FundingPurpose != FundingPurpose.NotSet
                ? Raldalio.Application.DTOs.Services.FundingPurposeText.Label(record.FundingPurpose)
                : null,
            required: true,
            help: "Prefills the purpose on a claim paid to this payee.", modeGated: false);
        var bureauHint = new LockedField("Funding purpose",
            Raldalio.Application.DTOs.Services.FundingPurposeText.Label(FundingPurpose.BureauPaymentFee),
            "What a payroll bureau is paid for. It is the only purpose this type takes.");
        // An archived record opens on "Archived"; every other case, new records included, opens on
        // "Active".
        var state = new SelectField("State", new[] { "Active", "Archived" },
            record?.IsArchived == true ? "Archived" : "Active",
            help: "An archived payee is not offered on a new claim. Claims already paid to them stay where they are.",
            modeGated: true);
        // A new record gets an empty status line, but the row holding it is only added for a
        // stored record.
        var statusRow = new LockedField("Status", record == null ? string.Empty : PaymentStatusLine(record));
        var stateRow = new LockedField("State", record?.IsArchived == true ? "Archived" : "Active");

        Items.Add(new GroupHead("Arrangement", When: chosen));
        Items.Add(new FieldRow(description, When: isSelf));
        Items.Add(new FieldRow(selfType, When: isSelf));
        // Shown only for an existing payroll bureau record.
        Items.Add(new FieldRow(bureauType, When: () => isBureau() && !isNew));
        Items.Add(new FieldRow(bureauPurpose, When: isBureau));
        // The same purpose field goes into two rows with opposite contractor conditions, so at
        // most one of them is visible at a time.
        Items.Add(new FieldRow(purpose, When: () => isContractor()));
        // Every other route but a bureau's is saved with a purpose too (the bureau's is fixed), so it is asked of each.
        Items.Add(new FieldRow(purpose, When: () => chosen() && !isBureau() && !isContractor()));
        Items.Add(new FieldRow(bureauHint, When: isBureau));
        if (!isNew)
        {
            // Only users who can manage funding may change the state; others see it locked.
            Items.Add(new FieldRow(statusRow, CanManageFunding ? state : stateRow));
        }

        // A zero or negative stored rate opens empty, which the help text treats as paying as
        // claimed.
        var rate = new TextField("Rate", record != null && record.Rate > 0 ? record.Rate.ToString("0.00") : null, help: "Leave empty to pay as claimed.");
        // FrequencyLabel maps NotSet, and anything other than weekly or fortnightly, to "Hourly",
        // so a new record opens on Hourly.
        var frequency = new SelectField("Frequency", PayFrequencies.Select(FrequencyLabel).ToList(), FrequencyLabel(record?.Frequency ?? Frequency.NotSet), modeGated: true);
        Items.Add(new GroupHead("Rate", When: rated));
        Items.Add(new FieldRow(rate, frequency, When: rated));

        // True only when the viewer is this client; the paid-direct hint and read-only text change
        // with it.
        var ownBehalf = ViewerUserId is { } v && user.Id == v;
        var direct = new SelectField("Paid direct", new[] { "Yes", PrimaryNo },
            record == null || record.PayDirect ? "Yes" : PrimaryNo,
            help: Raldalio.Client.Profile.ClientFundingRules.PaidDirectHint(ownBehalf), modeGated: true);
        var directRead = new LockedField("Paid direct",
            Raldalio.Client.Profile.ClientFundingRules.PaidDirectRead(record == null || record.PayDirect, ownBehalf));

        var gstClaimed = new SelectField("GST claimed", new[] { PrimaryNo, "Yes" },
            record?.GSTRegistered == true ? "Yes" : PrimaryNo,
            help: "A manager asks Finance from the Review tab; they answer it there.",
            modeGated: true);
        Func<bool> showGst = () => chosen() && isContractor();
        Func<bool> showDirect = () => chosen() && !isContractor();
        var directPrint = () => direct;
        // Both rows below use the same direct field instance. The paired row shows for a
        // contractor, or always for a stored record. The direct-only row shows for a new
        // non-contractor, and the GST-only row for a stored contractor.
        Items.Add(new FieldRow(directPrint(), gstClaimed, When: () => showGst() || !isNew));
        Items.Add(new FieldRow(directPrint(), null, When: () => isNew && showDirect()));
        Items.Add(new FieldRow(gstClaimed, null, When: () => !isNew && isContractor()));

        // The help text is chosen once, from the route at build time, and it is not worked out
        // again if the route changes later.
        var accountName = NeverOfflineField.From(
            new TextField("Account name", record?.BankAccountName, required: true,
                help: route() == PayeeRoute.Reimbursement ? "Whoever the account belongs to — often a parent's rather than the client's." : null),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.BankAccountName));
        var account = new BankAccountField("Bank account", record?.BankAccount, required: true);
        // A new record's particulars start from the client's first and last names.
        var particulars = new TextField("Particulars", record?.Particulars ?? Raldalio.Client.Funding.PayeeRouteRules.ClientParticulars(user.FirstName, user.LastName),
            help: "What the payee sees on their bank statement.");

        var code = new TextField("Code", record?.Code);
        var reference = new TextField("Reference", record?.Reference);

        var invoiceAsReference = new SelectField("Use the invoice number as the reference", new[] { PrimaryNo, "Yes" },
            record?.UseInvoiceNumberAsReference == true ? "Yes" : PrimaryNo,
            help: "Yes means a claim’s Reference field is the invoice number and nothing else goes in it.",
            modeGated: false);
        // The answer is read at each call, so rows gated on it follow the select as it changes.
        Func<bool> invref = () => invoiceAsReference.Value == "Yes";
        var invrefRead = new LockedField("Reference", "Each claim's invoice number");

        var phoned = new ToggleField("Confirmed by phone with the payee", false,
            "You phoned them on the number already on their record and they confirmed this change. The reviewer sees it in your name.");
        // A new record never counts as changing its bank account.
        Func<bool> bankChanging = () => record != null && account.Changed;
        // A changed account name counts too, as the scope's bank check has it.
        Func<bool> numberChanging = bankChanging;
        // numberChanging captured the first delegate, so the new bankChanging calls the account
        // check and then the scope's own check without calling itself.
        bankChanging = () => numberChanging() || scope.BankDetailsChanged();
        // The phone confirmation is asked only for stored contractor or company records whose bank
        // details are changing.
        var asksPhone = new Func<bool>(() => route() is PayeeRoute.Contractor or PayeeRoute.Company && isNew == false && bankChanging());

        Items.Add(new GroupHead("Bank account", When: chosen));
        // The warning is only shown on approved records, where changing the bank details affects
        // the approval.
        if (record is { ReviewStatus: PaymentReviewStatus.Approved })
        {
            Items.Add(new NoteLine(Raldalio.Core.Funding.PaymentReviewRules.BankChangeNoteFor(ApprovesPayeesOnEntry), "warn"));
        }

        Items.Add(new FieldRow(accountName, When: chosen));
        Items.Add(new FieldRow(account, particulars, When: chosen));
        Items.Add(new FieldRow(phoned, When: asksPhone));

        // The code field is in both rows. The reference shows as typed unless the invoice number
        // is used, and then it shows locked.
        Items.Add(new FieldRow(code, reference, When: () => !invref()));
        Items.Add(new FieldRow(code, invrefRead, When: invref));
        Items.Add(new FieldRow(invoiceAsReference, When: invoiceable));
        Items.Add(new NoteLine("Set above, this overrides the Reference on the bank account — every payment to this payee carries its own claim's invoice number instead.", When: invref));

        // A new record cannot choose "No further review". The initial value also only maps
        // NoFurtherReview to its label when the record is not new; a null or other rule opens on
        // "Every claim".
        IReadOnlyList<string> UntilApproved = ["Every claim", "Claims over a limit", "No further review"];
        IReadOnlyList<string> RecordedApproved = ["Every claim", "Claims over a limit"];
        var reviewRule = new SelectField("Review",
            isNew ? RecordedApproved : UntilApproved,
            record?.ReviewRule switch { ClaimReviewRule.AboveLimit => "Claims over a limit", ClaimReviewRule.NoFurtherReview when !isNew => "No further review", _ => "Every claim" },
            help: isNew ? Raldalio.Core.Funding.PaymentReviewRules.NewReviewRuleHint(ApprovesPayeesOnEntry) : null,
            modeGated: true);
        // "0.##" drops trailing zeros, so a stored 250.50 opens as 250.5.
        var reviewLimit = new TextField("Limit", record?.ReviewLimit is { } lim ? lim.ToString("0.##") : null,
            required: true, help: "Total per period before a claim is held for review. Splitting an invoice does not get under it.");
        IReadOnlyList<string> AnchoredWeeks = ["Week", "Fortnight", "Month"];
        // Any stored period other than week or month, or no record, opens on "Fortnight".
        var reviewPeriod = new SelectField("Per", AnchoredWeeks,
            record?.ReviewPeriod switch { ClaimReviewPeriod.Week => "Week", ClaimReviewPeriod.Month => "Month", _ => "Fortnight" },
            modeGated: true);
        // Reimbursements, the client's own accounts, get no claim review.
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
                help: "Part of each invoice is paid to IRD on the contractor’s behalf, the rest to them.", modeGated: true),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.PayIRD));
        var percentage = NeverOfflineField.From(
            new TextField("Portion to IRD", record is { IRDPercentage: > 0 } ir ? ir.IRDPercentage.ToString("0.##") : null,
                required: true, help: "Percentage of each invoice."),
            typeof(PaymentArrangementDto), nameof(PaymentArrangementDto.IRDPercentage));
        // HolderOf finds the stored payment with the client's IRD digits, and its name goes
        // through the IRD print rules. An empty result prints "Not recorded".
        var irdParticulars = new DerivedField("IRD particulars",
            () => $"{user.FirstName} {user.LastName} — {PrintedOrNotRecorded(HolderOf(user.IRDNumber))}",
            "The contractor's IRD number — what credits the payment to them.", true);
        // today is captured at build time, so a form left open across the year's change keeps the
        // earlier year's code.
        var irdCode = new DerivedField("IRD code",
            () => $"INCTax-{Raldalio.Core.Funding.FinancialYear.Containing(today).Code}",
            "Income tax, and the financial year this payment falls in. It rolls over on 1 April.", true);
        // A bureau can split too, but the split select's row is gated on withholds, so for a
        // bureau it keeps the stored PayIRD value.
        Func<bool> splitting = () => (isBureau() || withholds()) && payIrd.Value == "Yes";
        Items.Add(new GroupHead("Tax payment to IRD", When: withholds));
        Items.Add(new FieldRow(payIrd, When: withholds));
        Items.Add(new FieldRow(percentage, irdParticulars, When: splitting));
        Items.Add(new FieldRow(irdCode, When: splitting));

        // Documents are taken with the record only while adding.
        Func<bool> documentsOnTheRecord = () => isNew;
        // A new record added by someone who cannot manage funding must carry its documents at
        // once; the note prefix says so.
        var attachNow = isNew && !CanManageFunding;
        var onboarding = attachNow ? "Needed to add it" : OutcomesBeforeApproval;

        Items.Add(new GroupHead("Documents", When: isSelf));
        Items.Add(new NoteLine($"{onboarding}: proof of the bank account — a statement header or a deposit slip showing the account name and number.", When: isSelf));
        Items.Add(new GroupHead("Contractor documents", When: isContractor));
        Items.Add(new NoteLine($"{onboarding}: proof of the bank account and their first invoice, and for an independent contractor the signed support worker declaration. Later invoices go on the claim they belong to.", When: isContractor));
        // Each file field is shown for its own route condition. The agreements field alone also
        // collects stored files no other field keeps.
        var bankProof = AddFilesItem(record?.Id, PaymentEntity, "PayeeBankProof", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "Bank proof", "A statement header or deposit slip showing the account name and number.",
            noStoredCopy: "Attach proof of the bank account", documentsOnTheRecord: false, showWhen: chosen);
        var firstInvoice = AddFilesItem(record?.Id, PaymentEntity, "PayeeFirstInvoice", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "First invoice", "Their first invoice, addressed to the client.",
            noStoredCopy: "Attach their first invoice", documentsOnTheRecord: false, showWhen: isContractor);
        var declaration = AddFilesItem(record?.Id, PaymentEntity, "PayeeDeclaration", Raldalio.Core.Funding.ClaimRules.FileTypes,
            "Support worker declaration", "The signed declaration that they are permitted to work in NZ as a contractor.",
            noStoredCopy: "Attach the signed support worker declaration", documentsOnTheRecord: false, showWhen: withholds);
        var agreements = AddFilesItem(record?.Id, PaymentEntity, PaymentAgreementCategory, Raldalio.Core.Funding.ClaimRules.FileTypes,
            isNew ? "Agreements and other documents" : "Files",
            "Nothing attached. The agreement with this payee for this client goes here.",
            noStoredCopy: "Attach an agreement or other document", documentsOnTheRecord: false, showWhen: isContractor, stored: true);
        // Users without the funding right keep stored files in place.
        foreach (var f in new[] { bankProof, firstInvoice, declaration, agreements })
        {
            f.KeepsStored = !CanManageFunding;
        }

        // Prefilled holds when the lookup is creating a new payee linked to an existing record.
        Func<bool> prefilled = () => chosen() && lookup is { Mode: PayeeMode.New, Linked: not null };
        var submitNote = new AreaField("Note to the reviewer", record?.SubmitNote,
            help: "Printed on the review as written — why this payee, what the first claim is for.");
        // The reviewer note is only offered while adding, when the new payee is prefilled from a
        // linked record.
        Func<bool> saysWhy = () => documentsOnTheRecord() && prefilled();
        Items.Add(new GroupHead("For the review", When: saysWhy));
        Items.Add(new FieldRow(submitNote, When: saysWhy));
        string LinkedName() => scope.PayeeName();
        string LinkedIrd() => scope.PayeeIrdPrint();
        string LinkedPhone() => scope.PayeeMobile();
        string LinkedEmail() => scope.PayeeEmail();
        string LinkedPoliceCheckText() => scope.PayeePoliceCheck();
        // Each prefill value is null while no route is chosen, so the scope's payee lookups are
        // only called once one is.
        Func<string> companyName = () => chosen() ? LinkedName() : null;
        Func<string> irdOfRecord = () => chosen() ? LinkedIrd() : null;
        Func<string> phone = () => chosen() ? LinkedPhone() : null;
        Func<string> email = () => chosen() ? LinkedEmail() : null;
        Func<string> policeCheck = () => chosen() ? LinkedPoliceCheckText() : null;
        Func<bool> prefillShown = () => chosen() && prefilled();
        Items.Add(new GroupHead("From their own record", When: prefillShown));
        Items.Add(new FieldRow(new DerivedField("Company or name", companyName), When: prefillShown));
        Items.Add(new FieldRow(new DerivedField("IRD number", irdOfRecord), When: prefillShown));
        // Contact details and the police check are only shown for an existing match picked in the
        // lookup.
        Items.Add(new FieldRow(new DerivedField("Mobile", phone), new DerivedField("Email", email), When: isMatch));
        Items.Add(new FieldRow(new DerivedField("Police check", policeCheck), When: isMatch));

        if (isNew)
        {
            // The prefill block pairs the lookup, party and bank fields, and is only built when
            // adding.
            AddPayeePrefillBlock(new PayeeForm(lookup, party, accountName, account), prefillShown);
        }

        Func<int?> payeeId = () => lookup?.ExistingId;
        // Without a lookup, a stored type in SelfTypes is kept; anything else falls back to
        // Directly.
        Func<PaymentInformationType> chosenType = () => lookup?.Type ?? (SelfTypes.Contains(record?.Type ?? PaymentInformationType.NotSet) ? record.Type : PaymentInformationType.Directly);

        bool addingAnotherEmployee() => chosen() && isNew && route() is PayeeRoute.Contractor or PayeeRoute.Company && lookup?.MatchesContractor is true;
        Func<bool> anotherDefault = addingAnotherEmployee;
        // AddStatus ignores its argument and returns the scope's save line.
        _addStatus = () => AddStatus(record);

        // What the form lays down before saving.
        string AddStatus(PaymentArrangementDto _) => scope.SaveLine();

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
        // The scope's save and checks read the payee it sends, its type (a new payee's is the one the
        // lookup picked) and the default account it would demote; for an existing record, the stored ones.
        (scope.payeeId, scope.chosenType, scope.anotherDefault) = (scope.PayeeId, () => lookup?.Type ?? scope.ChosenType(), scope.HasOtherDefault);
        // The money check's payee is the one the scope sends too: for an existing record, the stored one,
        // which the lookup alone leaves out.
        payeeId = scope.PayeeId;

        // A reimbursement account is the client's own: the account it names is the one typed here,
        // and while no payee is being created the names it must carry are the client's.
        if (lookup is not null) lookup.AccountName = () => accountName.Value;
        // The client's own names go into the party, with the creating condition attached.
        if (party is not null) party.Own = (new TextField("First name", user.FirstName), new TextField("Last name", user.LastName), creating);

        // The route check refuses an unchosen route. For a new reimbursement, it also refuses when
        // no candidate name appears on the account. The candidates are: first and last name for an
        // existing payee; company, first and last for a contractor-facilitated type or someone
        // signing as a company; otherwise the joined full name. party is only read while isNew
        // holds, when it exists.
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
        // This plain assignment is replaced by the combined check on the next statement.
        _refuse = refuse;
        // Every other check the scope makes (the search, the purpose, the type, the new party, the
        // bank number, the rate, the tax split, the review limit, the documents) follows; it runs
        // each time, so an unchosen search is still lit up and a short suffix still padded.
        _refuse = () => { var scoped = scope.Refusal(); return refuse() ?? scoped; };

        // What has been added so far, so a second press does not add it twice if the first went part-way.
        int? added = null;
        // The payee is added once and its id kept in added. A second press after a failed file
        // upload skips straight to the files. A failed add returns its message and leaves added
        // null, so the next press tries the add again.
        _commit = async () =>
        {
            if (added == null)
                {
                    try { added = (await _apiClient.AddFundingPayeeAsync(BuildNewPayee())).Id; }
                    catch (Exception e) { return e.ToUserMessage(); }
                }
                var files = new[] { bankProof, firstInvoice, declaration, agreements };
                // Fields are flushed one at a time, always the first with pending files, until
                // none has any left. A missing receipt returns its own guidance and stops the
                // loop.
                while (files.Any(f => f.Pending.Count > 0))
                {
                    try { await files.First(f => f.Pending.Count > 0).AttachAllAsync(); }
                    catch (ReceiptMissing) { return ReceiptMissing.Guidance; }
                    catch (Exception e) { return e.ToUserMessage(); }
                }
                return null;
        };
        // An existing record is updated, its files flushed and its state set by the scope's save;
        // the payee added here is kept as the saved record, and its files go to it.
        Func<Task<string>> addOnce = _commit;
        // addOnce holds the adding delegate from above, so this replacement does not call itself.
        // A stored record saves through the scope, and a new one adds.
        _commit = () => record is not null ? scope.SaveAsync() : AddNewAsync();
        async Task<string> AddNewAsync()
        {
            var failed = await addOnce();
            // SavedRecordId is set even when the file step failed, so it holds the added payee's
            // id; it stays null only if the add itself failed.
            SavedRecordId = added;
            return failed;
        }
        foreach (var f in new[] { bankProof, firstInvoice, declaration, agreements })
        {
            // Each upload closure captures its own field f and reads added when it runs, so files
            // go to the payee id from the add that came before.
            f.Upload = file => _apiClient.UploadDocumentAsync(f.Entity, added.ToString(), file.Category ?? f.Category, file.Name, file.ContentType, file.Bytes);
        }

        // The new payee's request, as the scope's save builds it.
        NewFundingPayee BuildNewPayee() => new(_serviceClientId, scope.Request());

        // The edits the form holds to the money fields, by the record's member names: only those
        // changed from what the form opened with.
        Dictionary<string, dynamic> CollectChangeRequest()
        {
            // A value is only staged when it differs from what the form opened with. PayIRD
            // compares the select with the stored flag, and a new record counts as false.
            var staged = new Dictionary<string, dynamic>();
            if (account.Changed) staged[nameof(PaymentArrangementDto.BankAccount)] = account.Value;
            if ((payIrd.Value == "Yes") != (record?.PayIRD == true)) staged[nameof(PaymentArrangementDto.PayIRD)] = payIrd.Value == "Yes";
            if (percentage.Changed) staged[nameof(PaymentArrangementDto.IRDPercentage)] = percentage.DecimalValue;
            return staged;
        }

        // How the change began: on the phone with the payee, when they confirmed it there.
        string BeganAsConversation() => asksPhone() && phoned.IsOn ? phoned.Label : null;

        // Builds a staged arrangement from the current fields to work out the amounts shown before
        // saving. Reimbursements get no check and return default.
        _moneyCheck = () =>
        {
            // Each value is read from the form as it stands at the moment the check is called.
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
            var fields = CollectChangeRequest();
            // payeeId is captured as a variable, so the later assignment to scope.PayeeId is what
            // is read here.
            var existing = payeeId() != null ? _payments?.FirstOrDefault(p => p.Id == payeeId()) : null;
            // An empty typed account falls back to the stored payee's. Otherwise the staged
            // account is used if it changed, or the stored one if not.
            var savedAccountName = staging.BankAccount.Length == 0
                ? existing?.BankAccount
                : fields.TryGetValue(nameof(PaymentArrangementDto.BankAccount), out var stagedAccount)
                    ? stagedAccount
                    : existing?.BankAccount;
            // A bureau's threshold takes the account value parsed as money; every other route uses
            // the contractor threshold.
            var threshold = route() == PayeeRoute.PayrollBureau
                ? Money.BureauThreshold(staging, Money.ParseMoney(savedAccountName))
                : Money.ContractorThreshold(staging);
            var irdAside = Money.IrdAside(staging);
            var charged = Money.YouInvoice(staging);
            // The staged PayIRD and percentage are written onto staging after the threshold, IRD
            // portion and charge are worked out, so only ApprovalEvent sees them.
            if (fields.TryGetValue(nameof(PaymentArrangementDto.PayIRD), out var p))
            {
                staging.PayIRD = p == true;
            }

            if (fields.TryGetValue(nameof(PaymentArrangementDto.IRDPercentage), out var v) && v is decimal pct)
            {
                staging.IRDPercentage = pct;
            }

            // Stored payee with a changed account: true != false is true. New payee, account
            // untouched: false != true is true. New payee with a changed account gives false.
            bool nameChanging = account.Changed != (payeeId() == null);
            string begun = BeganAsConversation();
            // The charge is shown only when it differs from the threshold, and the IRD portion
            // only when it is not zero.
            return new MoneyCheck(nameChanging, payeeId(), begun, Money.ApprovalEvent(staging, savedAccountName), $"{threshold:C2}", charged == threshold ? null : $"{charged:C2}", irdAside == 0 ? null : $"{irdAside:C2}");
        };
        // The bank details are read back too, as the scope's check has them.
        Func<MoneyCheck> amounts = _moneyCheck;
        // The scope's bank check is joined with the amounts on every call.
        _moneyCheck = () => MoneyCheck.Joined(scope.BankCheck(), amounts());
        return true;
    }

    /// <summary>What the form is open as; a restarted payment form goes back to viewing before it opens again.</summary>
    private enum FormKinds { View }

    /// <summary>
    /// View is this enum's only member, and the restart puts the form back to it.
    /// </summary>
    private FormKinds FormKind { get; set; }

    /// <summary>How many repeated groups the form has drawn; a restarted form has none.</summary>
    private int GroupCount { get; set; }

    /// <summary>The mode the form was last put in; a restarted form has none.</summary>
    private string? Mode { get; set; }

    /// <summary>The form's failure line, as <see cref="Failure"/>.</summary>
    private string? Err { get => Failure; set => Failure = value; }

    /// <summary>A files field for <paramref name="parent"/>, with the add button's words in <paramref name="noStoredCopy"/>.</summary>
    private FilesField AddFilesItem(int? parent, string entity, string category, IReadOnlyList<string>? types, string heading, string? emptyText, string noStoredCopy)
        => AddFilesItem(parent, entity, category, allowedTypes: types, heading: heading, emptyText: emptyText, addLabel: noStoredCopy);

    /// <summary>
    /// A files field shown while <paramref name="showWhen"/> holds. With <paramref name="stored"/> it also takes the stored
    /// files no other field keeps. Files that are not <paramref name="documentsOnTheRecord"/> are held on the record this
    /// field belongs to, which is how a files field holds them.
    /// </summary>
    private FilesField AddFilesItem(int? parent, string entity, string category, IReadOnlyList<string>? types, string heading, string? emptyText,
        Func<bool>? showWhen, string noStoredCopy, bool documentsOnTheRecord, bool stored = false)
        => AddFilesItem(parent, entity, category, allowedTypes: types, heading: heading, emptyText: emptyText, addLabel: noStoredCopy, when: showWhen, catchAll: stored);

    /// <summary>
    /// An empty or null print shows as "Not recorded".
    /// </summary>
    private static string PrintedOrNotRecorded(string ird)
    {
        var printed = Raldalio.Core.Funding.IrdNumberRules.AsIrdPrints(ird);
        return printed is { Length: > 0 } ? printed : "Not recorded";
    }

    /// <summary>
    /// Reimbursement flags or a reimbursement-like type win first. A company becomes Company, a
    /// person becomes Contractor, and any other payee kind becomes Pays.
    /// </summary>
    private PayeeRoute RouteOf(PaymentArrangementDto record)
    {
        if (record.IsSelfReimbursement || Raldalio.Core.Funding.PaymentTypeRules.IsReimbursementLike(record.Type))
        {
            return PayeeRoute.Reimbursement;
        }

        return record.PayeeKind switch
        {
            PayeeKind.Company => PayeeRoute.Company,
            PayeeKind.Person => PayeeRoute.Contractor,
            _ => PayeeRoute.Pays,
        };
    }

    /// <summary>
    /// Leading zeros are dropped on both sides, so "012345678" matches a stored "12345678". Empty
    /// digits, or no payments list, give null.
    /// </summary>
    private string HolderOf(string ird)
    {
        var digits = Raldalio.Core.Funding.IrdNumberRules.Digits(ird).TrimStart('0');
        return digits.Length == 0 ? null : _payments?.FirstOrDefault(p => Raldalio.Core.Funding.IrdNumberRules.Digits(p.IRDNumber).TrimStart('0') == digits)?.Name;
    }

    /// <summary>
    /// Approved and returned lines add their date, who did it and any reason only when present. Any
    /// status not listed reads as awaiting review.
    /// </summary>
    private static string PaymentStatusLine(PaymentArrangementDto record)
    {
        return record.ReviewStatus switch
        {
            PaymentReviewStatus.Approved => $"Approved{(record.ApprovedOn is { } a ? " " + Stamp(a) : string.Empty)}{(record.ApprovedByName is { } by ? " by " + by : string.Empty)}",
            PaymentReviewStatus.Returned => $"Returned{(record.ReturnedOn is { } r ? " " + Stamp(r) : string.Empty)}{(record.ReturnedByName is { } rb ? " by " + rb : string.Empty)}{(record.ReturnReason is { Length: > 0 } why ? " — " + why : string.Empty)}",
            PaymentReviewStatus.FinanceReview => "Awaiting finance — the GST question is with Finance",
            PaymentReviewStatus.PaymentReverificationRequest => "Re-verification — the bank account changed and is being verified again",
            _ => $"Awaiting review{(record.SubmittedOn is { } s ? " · submitted " + Stamp(s) : string.Empty)}{(record.SubmittedByName is { } sb ? " by " + sb : string.Empty)}",
        };
    }

    /// <summary>
    /// Any frequency other than weekly or fortnightly is labelled "Hourly".
    /// </summary>
    private static string FrequencyLabel(Frequency frequency)
    {
        return frequency switch { Frequency.Weekly => "Weekly", Frequency.Fortnightly => "Fortnightly", _ => "Hourly" };
    }

    public bool CanAddDocuments { get; set; }

    public bool CanRemoveDocuments { get; set; }

    public bool DocumentsOnStaff { get; set; }

    /// <summary>
    /// Builds the string that names this one document, such as "document:" followed by the id.
    /// </summary>
    public static string DocumentScope(Guid id) => $"document:{id}";

    /// <summary>
    /// Same as DocumentScope, with "deletedocument:" in front instead.
    /// </summary>
    public static string DeleteDocumentScope(Guid id) => $"deletedocument:{id}";

    /// <summary>
    /// The document builders below look rows up in this list.
    /// </summary>
    public void SetPersonDocuments(IReadOnlyList<PersonDocumentRow> rows)
    {
        _personDocuments = rows;
    }

    private PersonDocumentRow PersonDocument(string key)
    {
        // A key that is not a GUID, or no list set, gives null.
        return Guid.TryParse(key, out var id) ? _personDocuments?.FirstOrDefault(d => d.Id == id) : null;
    }

    private static string UploadedLine(PersonDocumentRow file)
    {
        // The "by" part is left out when no uploader is recorded.
        return file.By.Length > 0 ? $"Uploaded {file.Uploaded} by {file.By}." : $"Uploaded {file.Uploaded}.";
    }

    /// <summary>
    /// Opens one stored document read-only and returns false when the key matches no row.
    /// </summary>
    private bool BuildPersonDocument(UserDetailDto user, string key)
    {
        var row = PersonDocument(key);
        if (row == null)
        {
            return false;
        }

        SetHead(row.Name, UploadedLine(row));

        var files = AddFilesItem(parent: user.Id, "User", row.Source.Category, null,
            "File", "This file is no longer on the record.", "Attach a file");
        // The files field is narrowed to this row's category and file id, and cannot attach
        // anything.
        files.OnlyCategories = [row.Source.Category];
        files.OnlyFileId = row.Id;
        files.Attaches = false;
        Items.Add(new FieldRow(
            new LockedField("Uploaded", row.Uploaded),
            new LockedField("By", row.By.Length > 0 ? row.By : "Not recorded")));
        return true;
    }

    /// <summary>
    /// Returns false without the add right; otherwise the commit uploads each pending file against
    /// the person.
    /// </summary>
    private bool BuildAddPersonDocument(UserDetailDto user)
    {
        if (!CanAddDocuments)
        {
            return false;
        }

        MarkAdd(true);
        SetHead("Add document", DocumentsOnStaff ? "A file held against this person." : "A file held against this person, not against a service or a service authorisation.", "PDF, Word, OpenDocument, spreadsheet and image files.");
        var files = AddFilesItem(null, "User", "General", types: PersonDocumentTypes, "Attached", "Nothing attached yet.", "Attach a file");
        _commit = async () =>
        {
            // Pressing save with nothing attached is refused rather than reported as a success.
            if (files.Pending.Count == 0)
            {
                return "Attach a file to add.";
            }

            // The loop runs over a copy because uploaded files are removed from Pending as it
            // goes. It stops at the first failure, so a retry only sends the files still pending.
            foreach (var file in files.Pending.ToList())
            {
                try
                {
                    await _apiClient.UploadDocumentAsync("User", user.Id.ToString(), "General", file.Name, file.ContentType, file.Bytes);
                    files.Pending.Remove(file);
                }
                catch (Exception e)
                {
                    return $"{file.Name} was not added. {e.ToUserMessage()}";
                }
            }

            return null;
        };
        return true;
    }

    /// <summary>
    /// Returns false for an unknown key or a document the rules say this user may not remove.
    /// </summary>
    private bool BuildPersonDocumentDelete(string key)
    {
        var file = PersonDocument(key);
        if (file == null || !PersonDocuments.MayRemove(CanRemoveDocuments, file))
        {
            return false;
        }

        Confirm("Delete", "Delete this document", true);
        SetHead(file.Name, UploadedLine(file), "The file is taken off this record. Anything that mentioned it by name in a note stays as written.");
        Items.Add(new FieldRow(new LockedField("Document", file.Name), null));
        Items.Add(new FieldRow(new LockedField("Kind", PersonDocuments.SubLine(file)), null));
        _commit = async () =>
        {
            try
            {
                // Any failure to delete comes back as the user's message; success returns null.
                await _apiClient.DeleteDocumentAsync(file.Id);
                return null;
            }
            catch (Exception e)
            {
                return e.ToUserMessage();
            }
        };
        return true;
    }

    public void SetPlannedPurchases(IReadOnlyList<PlannedPurchaseDto> purchases)
    {
        _plannedPurchases = purchases;
    }

    /// <summary>
    /// A null purchase means the form adds a new one under the given service line.
    /// </summary>
    private bool BuildAddPlanned(int serviceLineId) => BuildPlannedForm(serviceLineId, null);

    private bool BuildPlanned(int id)
    {
        var purchase = _plannedPurchases?.FirstOrDefault(p => p.Id == id);
        // An unknown id, or no list set, gives false without building the form.
        return purchase is not null && BuildPlannedForm(purchase.ServiceLineId, purchase);
    }
}
