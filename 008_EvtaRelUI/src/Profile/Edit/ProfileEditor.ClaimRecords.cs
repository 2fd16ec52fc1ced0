/*
 * Holds the editor's nested types for claim work: field groups for a claim and a payee, invoice
 * bytes paired with their extraction result, and report state. The authorisation form's current
 * line comes from its Target delegate and falls back to the stored Line when Target is null or
 * returns null.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Application.DTOs;
using Raldalio.Client;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private sealed partial record AuthorisationForm
    {
        // The line being edited right now.
        public ServiceLineListDto Current => Target?.Invoke() ?? Line;
    }

    /// <summary>
    /// Each select field sits beside the label list it is shown with, and the payee entries sit
    /// beside their ids.
    /// </summary>
    private sealed record ClaimForm(
        SelectField Purpose, IReadOnlyList<string> PurposeLabels,
        SelectField Payee, IReadOnlyList<ClaimPayee> Payees,
        IReadOnlyList<string> PayeeLabels,
        DateField From, DateField To, TextField Amount, TextField Reference,
        SelectField AddressedTo, TextField BankOnInvoice,
        IReadOnlyList<int> PayeeIds);

    /// The invoice after PDF extraction.
    private sealed record ClaimRead(byte[] Bytes, ClaimInvoiceRead Read)
    {
        /// <summary>
        /// Shortcut to the parsed invoice inside Read.
        /// </summary>
        public ClaimInvoicePdf Parsed => Read.Parsed;
    }

    /// <summary>
    /// Its properties are init-only, so a change of report state means building a new instance.
    /// </summary>
    private sealed class ClaimReport
    {
        /// <summary>
        /// Stays null unless an id is given when the instance is built.
        /// </summary>
        public int? Id { get; init; }
        public bool Busy { get; init; }
        /// <summary>
        /// Message text for the report; null when none was set.
        /// </summary>
        public string? Line { get; init; }
    }

    /// Whether the NASC-claim report can be asked for, with its
    /// plain-language line (success or failure).
    public sealed record ClaimReportOffer(
        bool CanReport, bool Busy, string? Line);

    private sealed partial record PayeeForm(
        PayeeLookupField Lookup, NewParty Party, TextField AccountName,
        BankAccountField BankAccount);
}
