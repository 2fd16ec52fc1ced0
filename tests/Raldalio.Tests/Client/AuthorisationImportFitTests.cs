/*
 * Checks how AuthorisationImportFit decides whether an imported authorisation suits the client
 * profile and service line it is opened from. The checks run in a set order: a usable document
 * first, then the right client, then a line for the service that carries a document.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;

namespace Raldalio.Tests.Client;

/// <summary>Whether an authorisation document belongs to the client and the service line it is offered for.</summary>
public class AuthorisationImportFitTests
{
    /// <summary>
    /// Of the two lines, only Respite (type 2) has a document, and the one warning is always
    /// present.
    /// </summary>
    private static ServiceAuthorisationImportPreview Preview(int clientId = 7, string? problem = null, bool readAsAuthorisation = true)
    {
        var preview = new ServiceAuthorisationImportPreview
        {
            Source = new ServiceAuthorisationPdf { IsServiceAuthorisation = readAsAuthorisation },
            ServiceClientId = clientId,
            MatchedClientName = "Ana Smith",
            Lines =
            [
                new ServiceAuthorisationImportLine { ServiceTypeId = 1, ServiceTypeName = "Home help" },   // no document
                new ServiceAuthorisationImportLine { ServiceTypeId = 2, ServiceTypeName = "Respite", Document = new CreateServiceDocumentRequest() },
            ],
            Warnings = ["The review date was guessed."],
        };
        if (problem is not null) preview.Problems.Add(problem);
        return preview;
    }

    /// <summary>
    /// The order of checks shows in the rows. A problem or a page not read as an authorisation is
    /// NotUsable. A different client is WrongClient, even though type 2 exists. Type 1 is
    /// WrongService because its line has no document.
    /// </summary>
    [Theory]
    [InlineData(7, null, true, 2, ImportFitOutcome.Fits)]
    [InlineData(7, "The page could not be read.", true, 2, ImportFitOutcome.NotUsable)]
    [InlineData(7, null, false, 2, ImportFitOutcome.NotUsable)]
    [InlineData(8, null, true, 2, ImportFitOutcome.WrongClient)]   // the client test comes before the service test
    [InlineData(7, null, true, 1, ImportFitOutcome.WrongService)]  // a line of the type without a document does not count
    public void The_document_must_be_readable_then_the_clients_then_hold_the_service(
        int documentClient, string? problem, bool readAsAuthorisation, int lineServiceType, ImportFitOutcome outcome)
    {
        // The profile is always client 7, so a preview for client 8 belongs to someone else.
        var fit = AuthorisationImportFit.Decide(Preview(documentClient, problem, readAsAuthorisation), profileClientId: 7, lineServiceType);
        Assert.Equal(outcome, fit.Outcome);
    }

    [Fact]
    public void A_fit_carries_its_line_and_the_readings_to_confirm()
    {
        // A fit returns the matching type-2 line, and with the warning on the preview it asks the
        // user for an answer.
        var fit = AuthorisationImportFit.Decide(Preview(), 7, 2);
        Assert.Equal(2, fit.Line!.ServiceTypeId);
        Assert.True(fit.NeedsAnswer);
    }

    [Fact]
    public void A_wrong_service_names_what_the_document_offers()
        => Assert.Equal(["Home help", "Respite"], AuthorisationImportFit.Decide(Preview(), 7, 3).ServicesOnPage);
}
