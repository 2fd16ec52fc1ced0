/*
 * Builds the editor's forms for crediting a paid claim, saving a planned purchase, and laying out
 * a meeting place with its access codes. BuildAddCredit fills the editor's items from a
 * ClaimCreditForm and hands the form's Refusal and SaveAsync to the editor through _refuse and
 * _commit. Each SaveAsync returns null on success or a message to show, and turns API exceptions
 * into text through Said. The meeting place layout rebuilds the whole item list whenever an access
 * code is added or removed, then wires the fields again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Core.Entities.Tenant.Clients;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// Form state for one planned purchase: a null record means it is created under serviceLineId,
    /// otherwise the record with its Id is updated.
    /// </summary>
    private sealed class PlannedPurchaseForm
    {
        public TextField name;
        public SelectField category;
        public TextField amount;
        public AreaField description;
        public PurchaseCategory[] categories;
        public SelectField frequency;
        public bool isNew;
        public SelectField state;
        public PlannedPurchaseDto record;
        public ProfileEditor editor;
        public int serviceLineId;

        /// <summary>
        /// Checks run in field order and stop at the first problem. The amount must parse and be
        /// zero or more, so 0 is accepted and -1 is refused.
        /// </summary>
        internal async Task<string?> SaveAsync()
        {
            if (name.Blank is null) return "Give the purchase a name.";
            if (category.SelectedIndex < 0) return "Pick a category.";
            if (!TryDecimal(amount.Value, out var value) || value < 0) return "An amount reads like 22.00.";
            // With no frequency picked, SelectedIndex -1 becomes 0, the first frequency. A new
            // purchase is always active; an existing one is active unless its state reads Stopped.
            var request = new SavePlannedPurchaseRequest
            {
                Name = name.Blank,
                Description = description.Value,
                Category = categories[category.SelectedIndex],
                Amount = value,
                Frequency = PurchaseFrequencies[Math.Max(0, frequency.SelectedIndex)],
                IsActive = isNew || state.Selected != "Stopped"
            };
            try
            {
                if (record is null) await editor._apiClient.CreatePlannedPurchaseAsync(serviceLineId, request);
                else await editor._apiClient.UpdatePlannedPurchaseAsync(record.Id, request);
                return null;
            }
            catch (Exception ex) { return editor.Said(ex); }
        }
    }

    /// <summary>
    /// A credit against a paid claim: the amount taken back, the credit note's number and the
    /// reason, with the credit note itself attached. Where crediting needs a reviewer, it is sent
    /// as a request.
    /// </summary>
    private bool BuildAddCredit(int claimId)
    {
        // Returns false, with nothing laid out, when the claim is not found or the provider rules
        // refuse a credit for its status.
        if (Claim(claimId) is not { } claim || !ProviderRules.CanCredit(claim.Status, CanCredit)) return false;

        // When GST is unsplit, the excluding-GST amount is the whole amount paid. Otherwise GST is
        // added, so 160.00 + 24.00 gives 184.00.
        var form = new ClaimCreditForm
        {
            claim = claim, editor = this, request = CreditIsRequest,
            paidTotal = claim.GstUnsplit ? claim.AmountExcludingGst : claim.AmountExcludingGst + claim.Gst,
            amount = new TextField("Amount to credit", null, true, null, "As on the credit note, GST included if any."),
            reference = new TextField("Credit note number", null, false),
            note = new AreaField("Administration note", null, "Why it is credited. Staff only.", true),
        };
        // GST registration comes from the payment arrangement whose Id matches the claim's
        // PaymentInformationId. If there is no match it is false, and the GST field then reads "No
        // GST".
        form.registered = _payments.FirstOrDefault(form.IsClaimAccount)?.GSTRegistered ?? false;
        // Clears the id of an earlier credit so the first save of this form calls the API.
        _creditRecorded = null;

        MarkAdd(true);
        SaveLabel = CreditIsRequest ? "Request this credit" : "Record this credit";
        SetHead(CreditIsRequest ? "Request credit" : "Credit",
            $"{FundingText.Or(claim.Reference)} · {FundingText.Or(claim.PayeeName)} · {FundingText.Cents(form.paidTotal)} paid.",
            CreditIsRequest ? "A reviewer decides the request before anything is taken back." : null);
        Items.Add(new FieldRow(new LockedField("Paid on this claim", FundingText.Cents(form.paidTotal))));
        Items.Add(new FieldRow(form.amount));
        // The derived fields are given the form's methods, not fixed text, so what they show
        // depends on the amount at the moment they are read.
        Items.Add(new FieldRow(new DerivedField("Excluding GST", form.ExcludingGstText, null, true),
            new DerivedField("GST", form.GstText, null, true)));
        Items.Add(new FieldRow(form.reference));
        Items.Add(new FieldRow(form.note));
        AddFilesItem(null, ClaimEntity, ClaimInvoiceCategory, ClaimRules.FileTypes, "Credit note", "Nothing attached.", "Attach the credit note");
        // The editor gets the form's check and save as delegates, so its save path runs this
        // form's rules.
        _refuse = form.Refusal;
        _commit = form.SaveAsync;
        return true;
    }

    private sealed class ClaimCreditForm
    {
        public ServiceClaimListDto claim;
        public TextField amount;
        public bool registered;
        public decimal paidTotal;
        public AreaField note;
        public ProfileEditor editor;
        public TextField reference;
        public bool request;

        internal bool IsClaimAccount(PaymentArrangementDto p) => p.Id == claim.PaymentInformationId;

        /// <summary>
        /// A blank amount does not count even if TryDecimal accepts it; both the parse and a
        /// non-empty trimmed value are needed.
        /// </summary>
        internal bool TryAmount(out decimal value) => TryDecimal(amount.Value, out value) && amount.Value.Trim().Length > 0;

        /// <summary>
        /// Shows a dash until the amount parses. A registered payee gets the GST part of the
        /// amount, and anyone else gets "No GST".
        /// </summary>
        internal string GstText() =>
            !TryAmount(out var value) ? "—" : registered ? FundingText.Cents(ClaimRules.Gst(value, true)) : "No GST";

        internal string ExcludingGstText() =>
            TryAmount(out var value) ? FundingText.Cents(ClaimRules.ExcludingGst(value, registered)) : "—";

        internal string? Refusal()
        {
            // The checks run in order: first the amount parses, then the cap against the total
            // paid, then a reason in the note.
            if (!TryAmount(out var value)) return "The amount to credit reads like 184.00.";
            if (ProviderRules.CapRefusal(value, paidTotal) is { } cap) return cap;
            if (note.Blank is null) return "A credit needs its reason — the administration note is what the statement cannot say.";
            return null;
        }

        internal async Task<string?> SaveAsync()
        {
            if (Refusal() is { } refusal) return refusal;
            // The result is ignored because Refusal has already proved that the amount parses.
            TryAmount(out var value);
            try
            {
                // ??= keeps the first credit's id. A save retried after an attachment fails reuses
                // that id and does not credit the claim a second time.
                editor._creditRecorded ??= await editor._apiClient.CreditClaimAsync(claim.Id, new CreditClaimRequest { Amount = value, Reference = reference.Blank, AdminNotes = note.Blank });
            }
            catch (Exception ex) { return editor.Said(ex); }
            // The files are attached to the credit's id. A partial-failure message is reworded for
            // a request or a recorded credit.
            if (await editor.FlushFilesAsync(editor._creditRecorded.Value) is { } partial)
                return partial.Replace("The document was saved", request ? "The credit request was sent" : "The credit was recorded");
            return null;
        }
    }

    private sealed partial class MeetingPlaceForm
    {
        public string key;
        public ProfileEditor editor;
        public LockedField region;
        public LockedField district;
        public TextField name;
        public SelectField type;
        public AddressField address;
        public TextField line2;
        public SelectField isDefault;
        public AreaField notes;
        public List<CodeEntry> codes;
        public bool changesCodes;
        public MeetingPlaceAddressType?[] typeValues;
        public bool isNew;
        public UserDetailDto user;
        public MeetingPlaceDto place;
        public string opened;

        /// <summary>
        /// The key is held as a string, so the place's Id is compared in its string form.
        /// </summary>
        internal bool IsOpened(MeetingPlaceDto p) => p.Id.ToString() == key;

        internal async Task<IReadOnlyList<AddressSuggestionDto>> SuggestAsync(string query) =>
            await editor._apiClient.GeocodeAutocompleteAsync(query);

        internal async Task<AddressDetailsDto> DetailsAsync(string picked) =>
            await editor._apiClient.GeocodeDetailsAsync(picked);

        internal void FillFromAddress(AddressField picked)
        {
            // The region falls back to placeholder text when the address has none. The district is
            // used only if it matches a known district's name.
            region.Value = picked.Region is { Length: > 0 } r ? r : "From the address";
            var d = picked.District;
            district.Value = d is { Length: > 0 } && editor._districts.Any(x => x.Name == d) ? d : "From the address";
        }

        internal void Layout()
        {
            // Clearing and rebuilding every item lets this be called after any change to the
            // access codes.
            editor.Items.Clear();
            editor.Items.Add(new GroupHead("Label", null));
            editor.Items.Add(new FieldRow(name, type));
            editor.Items.Add(new GroupHead("Address", null));
            editor.Items.Add(new FieldRow(address, null));
            editor.Items.Add(new FieldRow(line2, isDefault));
            editor.Items.Add(new FieldRow(region, district));
            editor.Items.Add(new GroupHead("Notes", null));
            editor.Items.Add(new FieldRow(notes, null));
            for (int i = 0; i < codes.Count; i++)
            {
                var entry = codes[i];
                // The remove action captures the entry, not its index, so it removes the right
                // code. The headings are renumbered by the relayout that follows.
                editor.Items.Add(new GroupHead($"Access code {i + 1}", () =>
                {
                    codes.Remove(entry);
                    Layout();
                    editor.Edited();
                }));
                editor.Items.Add(new FieldRow(entry.Kind, entry.Code));
                editor.Items.Add(new FieldRow(entry.Where, null));
            }
            // The add button appears only when codes may be changed; its label depends on whether
            // any codes exist yet.
            if (changesCodes)
                editor.Items.Add(new AddButton(codes.Count == 0 ? "Add an access code" : "Add another access code", AddCode));
            // The fields are wired again because every item was just replaced.
            editor.WireFields();
        }

        internal void AddCode()
        {
            // A new code starts empty with the default kind, and the relayout shows it at the end.
            codes.Add(MakeCodeEntry(null, default(AccessCodeKind), null));
            Layout();
            editor.Edited();
        }
    }
}
