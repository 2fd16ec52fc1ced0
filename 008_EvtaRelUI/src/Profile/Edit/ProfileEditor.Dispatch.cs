/*
 * Chooses and builds the editor's form for a scope string. Build first wipes the per-form state
 * left by the previous form, then matches the scope against prefixes and exact names and hands the
 * rest of the string, as a key or a parsed integer id, to one builder. A false result, from a
 * failed parse, a missing record or an unknown scope, means no form is opened. The other members
 * are helpers the builders share: enum dropdowns with humanised labels, header and add-mode
 * setters, claim permission checks, and the claim deletion form, which lays out its rows now and
 * leaves the server call to the _commit delegate run later.
 */
using System.Linq;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// The forms the profile editor opens, one per scope. Each page lives as a
/// partial of this class named for it.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>
    /// Returns the chosen builder's result, or false. Builders add to Items and set the save
    /// delegates from the cleared start made here, so a field missed in this reset would carry over
    /// from the last form into the next.
    /// </summary>
    private bool Build(UserDetailDto user, string scope)
    {
        // Bumped on every call, so a BuildSerial value read before a build no longer matches once
        // another build has begun.
        BuildSerial++;
        _ownInvoiceId = null;
        // Set before any builder runs, so anything reading _buildingFor during the build sees the
        // person this form is for.
        _buildingFor = user;
        // Only the bare scope "addauthorisation" keeps _returning, and _pageQueue below.
        // "addauthorisation:5" is a different string, so it resets both like every other scope.
        if (scope != "addauthorisation")
        {
            _returning = false;
        }
        // From here to the dispatch the form goes back to its defaults: no rows, the "Edit"
        // eyebrow and "Save changes" label, no footnote, no save or commit delegates, no held
        // draft, no checks and no view-mode actions.
        Items.Clear();
        IsWide = false;
        _holdsBankAccount = false;
        _footnote = null;
        _footnoteRead = null;
        HeadPerson = null;
        HeadCompany = null;
        Eyebrow = "Edit";
        SaveLabel = "Save changes";
        _saveLabelRead = null;
        _addStatus = null;
        _savesWithoutEdits = false;
        EndingLabel = null;
        EndingScope = null;
        IsDangerFinish = false;
        IsConfirm = false;
        _confirmSave = null;
        _saveQuestionTitle = null;
        _saveQuestionBack = null;
        _saveQuestionConfirm = null;
        SaveQuestion = null;
        ClearOverride();
        _apply = null;
        _commit = null;
        _holdExtras = null;
        _restoreExtras = null;
        _heldAs = null;
        _heldItem = null;
        _draftRefused = false;
        _files = null;
        _fileGroups.Clear();
        _afterWire.Clear();
        _prefill = null;
        _authForm = null;
        if (scope != "addauthorisation")
        {
            _pageQueue = null;
        }
        _claimForm = null;
        _claimRead = null;
        _claimReport = null;
        ResetAgencyRoster();
        WrongClientBlock = null;
        _payeeForm = null;
        _taxiRead = null;
        _credentialForm = null;
        _credentialFiles = null;
        _credentialCategory = null;
        _followUpOnSave = null;
        _readNotes.Clear();
        ClearCredentialSitting();
        _pendingRead = null;
        _refuse = null;
        _moneyCheck = null;
        _sheetChecks = null;
        // An empty array rather than null, so the warnings can be enumerated without a null check.
        CheckWarnings = System.Array.Empty<QueueCheck>();
        _questionAnswered = false;
        CheckTitle = null;
        CheckSourceLine = null;
        IsViewing = false;
        ViewEditScope = null;
        ViewDeleteScope = null;
        ViewCreditScope = null;
        ViewActLabel = null;
        ViewActTitle = null;
        ViewSecondaryLabel = null;
        ViewSecondaryScope = null;
        ViewSecondaryTitle = null;
        ViewWithdrawScope = null;
        ViewWithdrawTitle = null;
        ClearViewAct();
        ReferralScope = null;
        SavedLastLine = null;
        // Prefixed scopes come first. The text after the prefix goes unparsed to builders that
        // look up their own record, so what an empty or unknown key does depends on that builder.
        if (scope.StartsWith("view:", System.StringComparison.Ordinal))
        {
            return BuildView(user, scope["view:".Length..]);
        }
        if (scope.StartsWith("place:", System.StringComparison.Ordinal))
        {
            return BuildPlace(user, scope["place:".Length..]);
        }
        if (scope.StartsWith("archive-place:", System.StringComparison.Ordinal))
        {
            return BuildPlaceArchive(user, scope["archive-place:".Length..]);
        }
        if (scope.StartsWith("contact:", System.StringComparison.Ordinal))
        {
            return BuildContact(user, scope["contact:".Length..]);
        }
        // Must stay ahead of the general "remove-" branch below. Otherwise that branch would take
        // "remove-contact:abc", split it at the colon, fail to parse "abc" as a number and return
        // false.
        if (scope.StartsWith("remove-contact:", System.StringComparison.Ordinal))
        {
            return BuildContactRemove(user, scope["remove-contact:".Length..]);
        }
        if (scope.StartsWith("delete-credential:", System.StringComparison.Ordinal))
        {
            return BuildCredentialDelete(user, scope["delete-credential:".Length..]);
        }
        if (scope.StartsWith("paperwork:", System.StringComparison.Ordinal))
        {
            return BuildPaperworkFile(user, scope["paperwork:".Length..]);
        }
        // Numeric scopes join int.TryParse and the builder with &&. Text that is not a whole
        // number, such as "disability:x" or "disability:", returns false without calling the
        // builder.
        if (scope.StartsWith("disability:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["disability:".Length..], out var dis)
                && BuildDisability(user, dis);
        }
        if (scope.StartsWith("condition:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["condition:".Length..], out var cond)
                && BuildHealthEntry(user, HealthEntryCard.Condition, cond);
        }
        if (scope.StartsWith("mental:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["mental:".Length..], out var men)
                && BuildHealthEntry(user, HealthEntryCard.MentalHealth, men);
        }
        if (scope.StartsWith("allergy:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["allergy:".Length..], out var all)
                && BuildAllergy(user, all);
        }
        // Catch-all for removals of the form remove-kind:id, reached only after the specific
        // remove- scopes above have been tried.
        if (scope.StartsWith("remove-", System.StringComparison.Ordinal))
        {
            var removed = scope["remove-".Length..];
            var colon = removed.IndexOf(':');
            // Example: "remove-abc:7" gives kind "abc" and id 7. The colon must sit past position
            // 0, so "remove-:7" returns false. So does a scope with no colon at all, or one whose
            // id is not numeric.
            return colon > 0 && int.TryParse(removed[(colon + 1)..], out var removedId)
                && BuildRemoveEntry(user, removed[..colon], removedId);
        }
        if (scope.StartsWith("alert:", System.StringComparison.Ordinal))
        {
            return BuildAlert(user, scope["alert:".Length..]);
        }
        if (scope.StartsWith("deletealert:", System.StringComparison.Ordinal))
        {
            return BuildAlertDelete(user, scope["deletealert:".Length..]);
        }
        if (scope.StartsWith("note:", System.StringComparison.Ordinal))
        {
            return BuildNote(user, scope["note:".Length..]);
        }
        if (scope.StartsWith("deletenote:", System.StringComparison.Ordinal))
        {
            return BuildNoteDelete(user, scope["deletenote:".Length..]);
        }
        if (scope.StartsWith("journal:", System.StringComparison.Ordinal))
        {
            return BuildJournal(user, scope["journal:".Length..]);
        }
        if (scope.StartsWith("document:", System.StringComparison.Ordinal))
        {
            return BuildPersonDocument(user, scope["document:".Length..]);
        }
        if (scope.StartsWith("deletedocument:", System.StringComparison.Ordinal))
        {
            return BuildPersonDocumentDelete(scope["deletedocument:".Length..]);
        }
        if (scope == "adddocument")
        {
            return BuildAddPersonDocument(user);
        }
        if (scope.StartsWith("serviceline:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["serviceline:".Length..], out var lineId)
                && BuildServiceLine(lineId);
        }
        // Only the form with an id lands here. The bare "addauthorisation" falls through to the
        // switch at the end, which passes null.
        if (scope.StartsWith("addauthorisation:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addauthorisation:".Length..], out var lineId)
                && BuildAddAuthorisation(lineId);
        }
        if (scope.StartsWith("authorisation:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["authorisation:".Length..], out var authId)
                && BuildAuthorisation(authId);
        }
        if (scope.StartsWith("delete-authorisation:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["delete-authorisation:".Length..], out var deleteAuth)
                && BuildDeleteAuthorisation(deleteAuth);
        }
        if (scope.StartsWith("addexit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addexit:".Length..], out var addExitDoc)
                && BuildAddExit(addExitDoc);
        }
        if (scope.StartsWith("addexitnotice:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addexitnotice:".Length..], out var noticeDoc)
                && BuildAddExitNotice(noticeDoc);
        }
        if (scope.StartsWith("approveexit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["approveexit:".Length..], out var approveDoc)
                && BuildApproveExit(approveDoc);
        }
        if (scope.StartsWith("editexit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["editexit:".Length..], out var editDoc)
                && BuildEditExit(user, editDoc);
        }
        if (scope.StartsWith("withdrawexit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["withdrawexit:".Length..], out var withdrawDoc)
                && BuildWithdrawExit(user, withdrawDoc);
        }
        if (scope.StartsWith("archivepayment:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["archivepayment:".Length..], out var arcPay)
                && BuildArchivePayment(arcPay);
        }
        if (scope.StartsWith("withdrawnotice:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["withdrawnotice:".Length..], out var withdrawNotice)
                && BuildWithdrawNotice(user, withdrawNotice);
        }
        if (scope.StartsWith("declineexit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["declineexit:".Length..], out var declineDoc)
                && BuildDeclineExit(declineDoc);
        }
        if (scope.StartsWith("delete-line:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["delete-line:".Length..], out var deleteLineDoc)
                && BuildDeleteLine(deleteLineDoc);
        }
        if (scope.StartsWith("addhold:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addhold:".Length..], out var holdDoc)
                && BuildAddHold(holdDoc);
        }
        if (scope.StartsWith("resumeline:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["resumeline:".Length..], out var resumeLineId)
                && BuildResume(resumeLineId);
        }
        if (scope == "addconsent")
        {
            return BuildConsent(user, null);
        }
        if (scope.StartsWith("consent:", System.StringComparison.Ordinal))
        {
            // Consent, TaxiAccount and TaxiBooking look the key up first. A null result returns
            // false, and the builder is never called with it.
            var consent = Consent(scope["consent:".Length..]);
            return consent is not null && BuildConsent(user, consent);
        }
        if (scope.StartsWith("withdrawconsent:", System.StringComparison.Ordinal))
        {
            return BuildWithdrawConsent(user, scope["withdrawconsent:".Length..]);
        }
        if (scope == "addnottobesent")
        {
            return BuildAddNotToBeSent(user);
        }
        if (scope.StartsWith("endnottobesent:", System.StringComparison.Ordinal))
        {
            return BuildEndNotToBeSent(user, scope["endnottobesent:".Length..]);
        }
        if (scope == "addtaxiaccount")
        {
            return BuildTaxiAccount(user, null);
        }
        if (scope.StartsWith("taxiaccount:", System.StringComparison.Ordinal))
        {
            var taxiAccount = TaxiAccount(scope["taxiaccount:".Length..]);
            return taxiAccount is not null && BuildTaxiAccount(user, taxiAccount);
        }
        if (scope.StartsWith("archivetaxiaccount:", System.StringComparison.Ordinal))
        {
            return BuildArchiveTaxiAccount(scope["archivetaxiaccount:".Length..]);
        }
        if (scope == "addtaxibooking")
        {
            return BuildTaxiBooking(user, null);
        }
        if (scope.StartsWith("taxibooking:", System.StringComparison.Ordinal))
        {
            var booking = TaxiBooking(scope["taxibooking:".Length..]);
            return booking is not null && BuildTaxiBooking(user, booking);
        }
        if (scope.StartsWith("canceltaxibooking:", System.StringComparison.Ordinal))
        {
            return BuildCancelTaxiBooking(user, scope["canceltaxibooking:".Length..]);
        }
        if (scope.StartsWith("newreferral:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["newreferral:".Length..], out var fromExit)
                && BuildNewReferral(user, fromExit);
        }
        if (scope.StartsWith("addclaim:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addclaim:".Length..], out var addClaimDoc)
                && BuildAddClaim(addClaimDoc);
        }
        if (scope.StartsWith("claim:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["claim:".Length..], out var claimId)
                && BuildClaim(claimId);
        }
        if (scope.StartsWith("deleteclaim:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["deleteclaim:".Length..], out var deleteClaimId)
                && BuildDeleteClaim(deleteClaimId);
        }
        if (scope.StartsWith("addcredit:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addcredit:".Length..], out var creditDoc)
                && BuildAddCredit(creditDoc);
        }
        if (scope.StartsWith("payment:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["payment:".Length..], out var reduction)
                && BuildPayment(user, reduction);
        }
        if (scope.StartsWith("addplanned:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addplanned:".Length..], out var plannedDoc)
                && BuildAddPlanned(plannedDoc);
        }
        if (scope.StartsWith("planned:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["planned:".Length..], out var plannedId)
                && BuildPlanned(plannedId);
        }
        if (scope.StartsWith("purchase:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["purchase:".Length..], out var purchaseId)
                && BuildServicesPurchased(purchaseId);
        }
        if (scope.StartsWith("rates:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["rates:".Length..], out var doc)
                && BuildRates(doc);
        }
        if (scope.StartsWith("addadminpct:", System.StringComparison.Ordinal))
        {
            return int.TryParse(scope["addadminpct:".Length..], out var adminPctDoc)
                && BuildAddAdminPercentage(adminPctDoc);
        }
        if (scope.StartsWith("deleteadminpct:", System.StringComparison.Ordinal))
        {
            // Expects exactly two numbers after the prefix. "deleteadminpct:12:15" gives document
            // 12 and percentage 15. "deleteadminpct:12" and "deleteadminpct:12:15:1" split into
            // one or three parts and return false.
            var split = scope["deleteadminpct:".Length..].Split(':');
            return split.Length == 2
                && int.TryParse(split[0], out var docId)
                && int.TryParse(split[1], out var pct)
                && BuildDeleteAdminPercentage(docId, pct);
        }
        // Exact scopes with no argument. String matching is ordinal and case-sensitive, so
        // "addDisability" does not match "adddisability". Anything unmatched, including an empty
        // scope, returns false.
        return scope switch
        {
            "adddeposit" => BuildAddDeposit(),
            "depositrefund" => BuildDepositRefund(),
            "depositexit" => BuildDepositExit(),
            "addserviceline" => BuildAddServiceLine(),
            "newreferral" => BuildNewReferral(user, null),
            "addauthorisation" => BuildAddAuthorisation(null),
            "addpayment" => BuildAddPayment(user),
            "termination" => BuildTermination(user),
            "cancel" => BuildWithdraw(user),
            "rehire" => BuildRehire(user),
            "exitservice" => BuildExitService(user),
            "identity" => BuildIdentity(user),
            "prefs" => BuildPrefs(user),
            "addDisability" => BuildDisability(user, null),
            "addCondition" => BuildHealthEntry(user, HealthEntryCard.Condition, null),
            "addMental" => BuildHealthEntry(user, HealthEntryCard.MentalHealth, null),
            "addAllergy" => BuildAllergy(user, null),
            "allergyNone" => BuildAllergyNone(user),
            "email" => BuildEmails(user),
            "phone" => BuildPhones(user),
            "languages" => BuildLanguages(user),
            "ethnicity" => BuildEthnicities(user),
            "teams" => BuildTeams(user),
            "employment" => BuildEmployment(user),
            "righttowork" => BuildRightToWork(user),
            "credLicence" => BuildLicence(user),
            "credPolice" => BuildPoliceCheck(user),
            "credPassport" => BuildPassport(user),
            "credVisa" => BuildVisa(user),
            "payroll" => BuildPayroll(user),
            "bank" => BuildBank(user),
            _ => false
        };
    }

    /// <summary>
    /// Turns an enum value's name into a sentence: a capital that follows a
    /// non-capital starts a new word, written in lower case.
    /// </summary>
    private static string Humanize(string enumName)
    {
        // The capacity is only a starting size; the builder grows if more spaces are needed.
        var humanised = new System.Text.StringBuilder(enumName.Length + 4);
        for (var i = 0; i < enumName.Length; i++)
        {
            // A space goes in only where an upper-case letter follows a character that is not
            // upper case, so a run of capitals stays together. Example: "NotYetPaid" becomes "Not
            // yet paid". "ABCode" stays "ABCode" because each of its capitals follows a capital.
            if (i > 0 && char.IsUpper(enumName[i]) && !char.IsUpper(enumName[i - 1]))
            {
                humanised.Append(' ');
                humanised.Append(char.ToLowerInvariant(enumName[i]));
            }
            else
            {
                // The first character is copied as it is, so the sentence keeps the enum name's
                // opening capital.
                humanised.Append(enumName[i]);
            }
        }
        return humanised.ToString();
    }

    /// <summary>
    /// A dropdown for an enum, its options humanised; with a <paramref name="notSetLabel"/>
    /// a blank value is offered first, and a null <c>current</c> shows that label.
    /// </summary>
    private static (SelectField Select, T?[] Values) EnumSelect<T>(
        string label, T? current, bool required = false, string? notSetLabel = null, string? hint = null,
        string? blankLabel = null, bool optional = false, string? note = null, string? help = null)
        where T : struct, System.Enum
    {
        // An optional pick offers a blank first, under the label given or "Not set".
        notSetLabel ??= blankLabel ?? (optional ? "Not set" : null);
        hint ??= help ?? note;
        // Values and labels are built in the same order and stay matched index for index:
        // labels[i] is the text for Values[i]. This lets a caller map a picked option's position
        // back to its enum value.
        var values = System.Enum.GetValues<T>().Cast<T?>().ToList();
        var labels = values.Select(v => Humanize(v.ToString()!)).ToList();
        // With a blank offered, both lists shift by one together, and index 0 holds a null value
        // under the not-set label.
        if (notSetLabel is not null)
        {
            values.Insert(0, null);
            labels.Insert(0, notSetLabel);
        }
        // The shown text is the humanised name of current, the same text its option carries. A
        // null current with no not-set label gives null.
        var shown = current is null ? notSetLabel : Humanize(current.ToString()!);
        return (new SelectField(label, labels, shown, required, hint: hint), [.. values]);
    }

    /// <summary>
    /// Sets the title, the line under it and the footnote together.
    /// </summary>
    private void SetHead(string title, string? subtitle = null, string? footnote = null)
    {
        Title = title;
        Subtitle = subtitle;
        // Build clears _footnote, so a form that calls SetHead without a footnote shows none.
        _footnote = footnote;
    }

    /// <summary>
    /// Marks a save as one that adds: "Add" as the eyebrow and the save label.
    /// </summary>
    private void MarkAdd(bool isAdd = true)
    {
        // A false argument leaves the "Edit" eyebrow and "Save changes" label that Build set, so
        // callers can pass a condition instead of branching.
        if (!isAdd)
        {
            return;
        }
        Eyebrow = "Add";
        SaveLabel = "Add";
    }

    /// <summary>A field's text as it stands.</summary>
    private static string Blank(TextField field) => field.Blank;

    private bool OffersClaimChange(ServiceClaimListDto claim)
    {
        // The is var patterns always match and only name the values. Because && binds before ||,
        // the amount test reads: a non-negative amount, or a negative one only when the viewer may
        // credit and credits are not requests. The last argument to MayChange is true only when
        // the claim has a creator who is the viewer; a null CreatedById gives false.
        return claim.IrdClaim is var ird && claim.Status is var status
            && claim.ReviewStatus is var review
            && (claim.Amount >= 0 || CanCredit && !CreditIsRequest)
            && ClaimRules.MayChange(ird, status, review, ManagesClaims, CanAddClaims,
                claim.CreatedById is { } created && created == ViewerUserId);
    }

    /// <summary>
    /// Delete rights come from ClaimRules.CanDelete alone, using the same was-it-mine test as
    /// OffersClaimChange. BuildDeleteClaim checks this before it lays out its form.
    /// </summary>
    private bool OffersClaimDelete(ServiceClaimListDto claim)
    {
        return ClaimRules.CanDelete(claim.Status, IsAdministrator, CanDeleteClaims,
            claim.CreatedById is { } created && created == ViewerUserId,
            claim.ReviewStatus);
    }

    /// <summary>The other half of a split claim, if the claim has one.</summary>
    private ServiceClaimListDto? SplitPartner(ServiceClaimListDto claim)
    {
        // A claim whose document has no entry in _documentClaims has no partner.
        if (!_documentClaims.TryGetValue(claim.ServiceDocumentId, out var group))
        {
            return null;
        }
        // Support and administration claims are searched together, so a pair may span both lists.
        var siblings = group.SupportClaims.Concat(group.AdministrationClaims).ToList();
        // Each claim is keyed by document, payment information and the date parts of its start and
        // end, so times of day do not keep two claims from pairing. Partners returns a map from
        // claim id to partner id. The partner is then fetched from the same list, or null if it is
        // not there.
        return ClaimPairRules.Partners(siblings.Select(c => new ClaimPairMember(c.Id,
                new ClaimPairKey(c.ServiceDocumentId, c.PaymentInformationId,
                    c.ClaimStartDate.Date, c.ClaimEndDate.Date), c.IrdClaim)))
            .TryGetValue(claim.Id, out var partner)
                ? siblings.FirstOrDefault(c => c.Id == partner) : null;
    }

    /// <summary>
    /// Deletes a claim. A settled claim needs a reason, kept with the History
    /// entry. A split's other half goes with it.
    /// </summary>
    private bool BuildDeleteClaim(int claimId)
    {
        // Returns false, so no form opens, when the id matches no claim or this viewer may not
        // delete it.
        var claim = Claim(claimId);
        if (claim is null || !OffersClaimDelete(claim))
        {
            return false;
        }
        // settled decides three things below: the footnote and the "What changes" rows, whether
        // the Paid row is shown, and whether a reason is required.
        var settled = ClaimRules.DeleteNeedsReason(claim.Status, claim.ReviewStatus);
        var payee = FundingText.Or(claim.PayeeName);
        // The displayed amount adds GST unless the claim is GST-unsplit. Example: 100.00 excluding
        // GST with 15.00 GST shows 115.00, or 100.00 when GstUnsplit is set. The partner row below
        // uses the same rule.
        var amount = claim.GstUnsplit ? claim.AmountExcludingGst : claim.AmountExcludingGst + claim.Gst;
        var reference = FundingText.Or(claim.Reference);
        Confirm("Delete", "Delete this claim", destructive: true);
        SetHead(reference,
            $"{payee} · {FundingText.Cents(amount)} · {claim.StatusDisplay}.",
            settled
                ? "Deleting takes this claim off the record as if it had never been entered. Where the payee was overpaid, credit the claim instead."
                : "Nothing has been paid against this claim, so deleting it takes no money back.");
        Items.Add(new FieldRow(new LockedField("Claim", reference)));
        Items.Add(new FieldRow(new LockedField("Paid to", payee)));
        Items.Add(new FieldRow(new LockedField("Amount as invoiced", FundingText.Cents(amount))));
        Items.Add(new FieldRow(new LockedField("Status", claim.StatusDisplay)));
        // The Paid row appears only for settled claims. It reads "Not yet paid" when DatePaid is
        // empty.
        if (settled)
        {
            Items.Add(new FieldRow(new LockedField("Paid", claim.DatePaid is { } paid
                ? Handled(claim.PaidByName, paid) : "Not yet paid")));
        }
        Items.Add(new GroupHead("What changes"));
        if (settled)
        {
            Items.Add(new FieldRow(new LockedField("Left to spend on this service authorisation",
                "The amount goes back onto what is left to spend")));
            Items.Add(new FieldRow(new LockedField("Money already paid",
                "Not recalled — anything paid to " + payee + " stays paid")));
            Items.Add(new FieldRow(new LockedField("The ledger and statement", "The claim comes off both")));
        }
        else
        {
            Items.Add(new FieldRow(new LockedField("Left to spend on this service authorisation",
                "The amount stops being committed. Nothing is paid back — nothing had been paid")));
        }
        Items.Add(new FieldRow(new LockedField("The invoice",
            "Goes with the claim, out of the document store")));
        // A partner found here is only described on the form. The delete call sends this claim's
        // id and reason and nothing else.
        var partner = SplitPartner(claim);
        if (partner is not null)
        {
            Items.Add(new FieldRow(new LockedField("The other half of the split",
                FundingText.Cents(partner.GstUnsplit ? partner.AmountExcludingGst : partner.AmountExcludingGst + partner.Gst)
                + (partner.IrdClaim ? " to IRD in the payee's name" : " to " + FundingText.Or(partner.PayeeName))
                + " is deleted with it")));
        }
        Items.Add(new FieldRow(new LockedField("This person's History",
            settled ? "Records the deletion, the claim number, the amount, its status and the reason"
                    : "Records the deletion, the claim number and the amount")));

        // Stays null for an unsettled claim, so the commit then sends a null reason.
        AreaField? reason = null;
        if (settled)
        {
            reason = new AreaField("Why it is being deleted", null,
                "Kept with the History entry.", required: true);
            Items.Add(new GroupHead("Reason"));
            Items.Add(new FieldRow(reason));
        }
        // Runs later, not during the build, and captures claimId, settled and the reason field. It
        // returns null when the delete went through. Otherwise it returns the text to show: the
        // missing-reason prompt, or what Refused makes of the exception.
        _commit = async () =>
        {
            // Checked before any server call, so a settled claim with a blank reason never reaches
            // the API. reason is always set when settled is true, which the ! depends on.
            if (settled && reason!.Blank is null)
            {
                return "Say why this claim is being deleted. The reason is kept with the History entry.";
            }
            try
            {
                await _apiClient.DeleteClaimAsync(claimId, reason?.Blank);
                return null;
            }
            catch (System.Exception exception)
            {
                // Any exception from the call is turned into a message by Refused instead of
                // escaping the delegate.
                return Refused(exception);
            }
        };
        // True means the form is ready: its rows are in Items and _commit is set.
        return true;
    }
}
