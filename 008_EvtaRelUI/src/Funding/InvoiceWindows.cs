using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The restore payload for a claim's invoice pane: the claim it belongs to, and the
/// document the click asked for. When the operator clicks a particular document they
/// should land on that exact file, not on whichever invoice the claim-scoped lookup
/// happens to favour.
/// </summary>
/// <param name="ClaimId">the claim whose invoice the pane shows</param>
/// <param name="Reference">the claim's label, for the title bar</param>
/// <param name="ClientName">whom it was raised for</param>
/// <param name="DocumentId">the document the click asked for (null → the claim's invoice)</param>
public sealed record InvoiceWindowRecord(int ClaimId, string Reference, string ClientName, Guid? DocumentId = null);

/// <summary>
/// The invoice pane a funding claim's <b>Invoice</b> column opens — <em>lookup only,
/// nothing to decide</em>, so it belongs in a <i>normal</i> window rather than a modal.
/// This is for reading what was raised, or fetching it to send on.
/// </summary>
public static class InvoiceWindows
{
    /// <summary>The window kind, and its restore registration's key.</summary>
    public const string Kind = "invoice";

    /// <summary>
    /// Is there anything to show? A claim with no documents, or one paid as a claim
    /// only, offers nothing.
    /// </summary>
    public static bool HasInvoice(FundingClaimRowDto claim) =>
        claim.Payment.DocumentCount > 0 && claim.Payment.Route != DirectCreditRoute.ClaimOnly;

    /// <summary>
    /// Open (or focus) the invoice pane for <paramref name="claim"/>.
    /// <paramref name="documentId"/> is the document the operator actually clicked —
    /// see <see cref="InvoiceWindowRecord"/>.
    /// </summary>
    public static Task OpenAsync(IRecordPopout popout, IFileOpener files, IRaldalioApiClient api, FundingClaimRowDto claim, Guid? documentId = null) =>
        OpenAsync(popout, files, api, claim.InvoiceClaimId > 0 ? claim.InvoiceClaimId : claim.Id,
            ClaimRules.Name(claim.ReferenceShown, claim.Id), claim.ClientName, documentId);

    /// <param name="reference">
    /// What the operator sees the claim as — possibly a provider's, which is the whole
    /// reason this overload exists. The live clients pass that.
    /// </param>
    public static async Task OpenAsync(IRecordPopout popout, IFileOpener files, IRaldalioApiClient api, int claimId, string reference, string clientName, Guid? documentId = null)
    {
        if (popout.CanPopOut)
        {
            // The record carries the clicked document id so the pane can reopen on that exact file
            // when restored.
            popout.Open(new RecordHandle(Kind, claimId, $"Invoice · {reference} · {clientName}",
                new InvoiceWindowRecord(claimId, reference, clientName, documentId)));
            // The pane loads the document itself, so nothing is downloaded on this path.
            return;
        }

        // Not on the ambient host (Keep Out): fetch it and hand it to the browser — it opens on its own.
        var id = documentId;
        if (id is null)
        {
            // The documents are looked up by the claim id passed in, which the claim overload sets
            // to InvoiceClaimId when that is positive, so a claim invoiced under another claim
            // fetches that claim's documents.
            var documents = await api.GetDocumentsForEntityAsync("ServiceClaim", claimId.ToString());
            // A document categorised ClaimInvoice, matched case-insensitively, wins; otherwise the
            // first document is used, so any attachment is better than none.
            id = (documents.FirstOrDefault(d => string.Equals(d.Category, "ClaimInvoice", StringComparison.OrdinalIgnoreCase))
                ?? documents.FirstOrDefault())?.Id;
        }
        // Reaching here with no id means no document was clicked and the claim has none attached,
        // so the caller gets an exception rather than a silent no-op.
        if (id is { } docId)
        {
            // The whole file is downloaded into memory before the browser is handed it.
            var (bytes, fileName, contentType) = await api.DownloadDocumentAsync(docId);
            await files.OpenAsync(fileName, contentType, bytes);
        }
        else throw new InvalidOperationException("Nothing is attached to this claim.");
    }
}
