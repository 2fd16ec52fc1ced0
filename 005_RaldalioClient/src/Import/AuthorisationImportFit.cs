using Raldalio.Application.DTOs.Services;
using System.Linq;

namespace Raldalio.Client.Import;

/// <summary>
/// The question behind <see cref="ImportFitOutcome"/>: does this document belong to the client and service
/// line it is being offered for?
/// </summary>
public static class AuthorisationImportFit
{
    /// <summary>
    /// Decides it. The client test comes first; the service test then looks for the matching line.
    /// </summary>
    public static ImportFit Decide(ServiceAuthorisationImportPreview preview, int profileClientId, int lineServiceTypeId)
    {
        // Any reported problem, or a source not read as a service authorisation, ends the decision
        // here before client or service are looked at.
        if (preview.Problems.Count > 0 || !preview.Source.IsServiceAuthorisation)
            return new ImportFit(ImportFitOutcome.NotUsable, null, null, null, null);

        // A document for another client is refused even if it holds a line of the right service
        // type; the matched client name is carried so it can be shown.
        if (preview.ServiceClientId != profileClientId)
            return new ImportFit(ImportFitOutcome.WrongClient, null, preview.MatchedClientName, null, null);

        // The matching line is the one of the profile line's service type that carries a document;
        // failing that, name what the document offers instead.
        var line = preview.Lines.FirstOrDefault(l => l.ServiceTypeId == lineServiceTypeId && l.Document is not null);
        // Lines of the right type without a document do not count. The offered names fall back to
        // the source service id, and lines with neither are dropped, so the list can be empty.
        if (line is null)
            return new ImportFit(
                ImportFitOutcome.WrongService,
                null,
                null,
                preview.Lines
                    .Select(l => l.ServiceTypeName ?? l.Source.ServiceId)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => n!)
                    .ToList(),
                null);

        // Only a fitting result carries the preview's warnings, copied into a new list.
        return new ImportFit(ImportFitOutcome.Fits, line, null, null, preview.Warnings.ToList());
    }
}
