namespace Raldalio.Client.Import;

/// <summary>What the import does with one row.</summary>
public enum ImportLineAction
{
    /// <summary>Nothing: the row is refused, with its note saying why.</summary>
    Blocked,

    /// <summary>A new service line for the client, with the authorisation as its document.</summary>
    CreateLineAndDocument,

    /// <summary>The authorisation is added as a document to the line the client already has.</summary>
    AddDocumentToExistingLine,
}
