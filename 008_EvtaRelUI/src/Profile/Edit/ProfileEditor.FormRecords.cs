using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// The credential's own values, read into one place.
    /// </summary>
    private sealed partial record CredentialForm;

    /// <summary>
    /// The line behind each of the credential's follow-ups: its scope and its lead.
    /// </summary>
    private sealed record CredentialFollowUp(string Scope, string Lead);

    /// <summary>
    /// A funding check's lines and the heading over them.
    /// </summary>
    public sealed partial record MoneyCheck(string Title, IReadOnlyList<CheckRow> Rows);
    private sealed record ExceptionRateFields(TextField Rate, AreaField Reason)
    {
        /// <summary>
        /// A rate made only of whitespace counts as no rate, so the reason is not needed for it.
        /// </summary>
        public bool HasRate => !string.IsNullOrWhiteSpace(Rate.Value);
    }

    /// <summary>A field on the form and the name it is opened under.</summary>
    private sealed class OpenedField
    {
        public OpenedField(FieldAt place, string @base) { Place = place; Base = @base; }
        public FieldAt Place { get; }
        /// <summary>
        /// Base can be changed after opening, while the field's place stays fixed.
        /// </summary>
        public string Base { get; set; }
    }

    /// <summary>
    /// A held bundle, so the form can say what is waiting.
    /// </summary>
    private sealed record HeldAs(
        EvtaRel.UI.Services.Connectivity.HeldWorkKind Kind,
        string What, string Detail, string FirstLine);

    private sealed record PendingRead(string FileName, Action Apply);

    private sealed record QueueRow(string ForLine, AuthorisationClient Chosen);

    /// <summary>
    /// One uploaded file's authorisation pages, kept with its bytes and preview so the pages can be
    /// worked through one at a time.
    /// </summary>
    private sealed class PageQueue
    {
        public PageQueue(
            string fileName,
            byte[] bytes,
            ServiceAuthorisationImportPreview preview,
            List<PageService> services)
        {
            FileName = fileName;
            Bytes = bytes;
            Preview = preview;
            Services = services;
        }

        public string FileName { get; }
        public byte[] Bytes { get; }
        public ServiceAuthorisationImportPreview Preview { get; }
        /// <summary>
        /// Services can be replaced after the queue is built, while the file, bytes and preview
        /// stay fixed.
        /// </summary>
        public List<PageService> Services { get; set; }
        /// <summary>
        /// Index marks the current page and is moved by the queue's users; nothing here keeps it
        /// within Services.
        /// </summary>
        public int Index { get; set; }
        public bool Pending { get; set; }
    }

    /// <summary>
    /// One authorisation row's edit: the dates, hours and units
    /// the coordinator entered, with the Picker's service line.
    /// </summary>
    private sealed partial record AuthorisationForm(
        ServiceLineListDto Line, DateField From, DateField To, DateField Received,
        TextField Hours, TextField Units, DateField Effective,
        TextField Coordination, SelectField Picker = null,
        List<string> PickerOptions = null,
        Dictionary<string, ServiceLineListDto> PickerLines = null,
        Dictionary<string, ServiceTypeDto> PickerTypes = null,
        TextField NascCoordinator = null,
        Func<ServiceLineListDto> Target = null,
        TextField PurchaseOrder = null)
    {
        /// <summary>
        /// The picker fields are optional, so a row with no Picker edits the line it was built with
        /// rather than choosing one.
        /// </summary>
        public bool PickLine => Picker != null;
        /// <summary>
        /// A row with no service line reports 0, so callers must treat 0 as no line rather than a
        /// real id.
        /// </summary>
        public int LineId => Line?.Id ?? 0;
    }

    public sealed partial record MoneyCheck
    {
        /// <summary>
        /// The amounts a payee is paid at its rate: what reaches the account, what they invoice and what is set aside
        /// for IRD where those differ, what approving it leads to and how the change began. A changing account
        /// heads it as the bank details check; a payee not yet on the register is said to be added.
        /// </summary>
        public MoneyCheck(bool nameChanging, int? payeeId, string begun, string approval, string threshold, string charged, string irdAside)
            : this(nameChanging ? MoneyCheckRules.PayeeTitle : "Check the amounts", new[]
            {
                new CheckRow("Payee record", payeeId is null ? "New, added with this save" : "Already on the register", CheckTier.Plain),
                new CheckRow("Reaches their account", threshold, CheckTier.Big),
                charged is null ? null : new CheckRow("They invoice", charged, CheckTier.Plain),
                irdAside is null ? null : new CheckRow("Set aside for IRD", irdAside, CheckTier.Plain),
                new CheckRow("Approval", approval, CheckTier.Plain),
                begun is null ? null : new CheckRow("Confirmed", begun, CheckTier.Plain),
            }.OfType<CheckRow>().ToList())
        { }

        /// <summary>Both checks on one pane, the first's title over both; either alone as it is.</summary>
        public static MoneyCheck Joined(MoneyCheck first, MoneyCheck then) =>
            first is null ? then : then is null ? first : first with { Rows = [.. first.Rows, .. then.Rows] };
    }
}

/// <summary>How a bank account typed on the payment form is written back.</summary>
internal static class BankAccountText
{
    extension(string account)
    {
        /// <summary>Grouped bank, branch, account and suffix; null while nothing is typed.</summary>
        internal string Formatted => account.Trim().Length == 0 ? null : MoneyCheckRules.GroupAccount(account);
    }
}
