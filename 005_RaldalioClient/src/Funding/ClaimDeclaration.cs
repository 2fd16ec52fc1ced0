namespace Raldalio.Client.Funding;

/// <summary>One statement in the declaration, with any statements placed under it.</summary>
public sealed record DeclarationItem(string Text, IReadOnlyList<string> Subs);

/// <summary>
/// What is signed when a claim is submitted. One place for it, so the page that asks for the
/// signature, the record that holds it, and anything printed from either say the same thing:
/// one drifting apart from the others would sign a worker to something their claim record does
/// not show.
/// </summary>
public static class ClaimDeclaration
{
    /// <summary>
    /// This wording is shown and stored as it stands; changing it changes what every later claim is
    /// signed to.
    /// </summary>
    public const string Heading =
        "By submitting this claim for payment I/my authorized representative acknowledge the following:";

    /// <summary>Said where the organisation is not filled in.</summary>
    public const string NoName = "Your service provider";

    /// <summary>The statements, in the order they are signed.</summary>
    public static IReadOnlyList<DeclarationItem> Items(string? organisation) => new[]
    {
        new DeclarationItem(
            "All claims submitted are within the current Purchasing Guidelines for Choices in Community Living.",
            Array.Empty<string>()),
        new DeclarationItem(
            "I am responsible for managing my own funding, this means:",
            new[]
            {
                "I have checked all invoices submitted by contractors and ensure that they match the claim I am submitting.",
                "I have uploaded copies of all invoices/wage reimbursements to match the claim I have submitted, and have retained a copy for any audit authorized by the funder.",
                "I have retained all financial records where I employ staff directly.",
                "I am only submitting a claim for services already provided or purchased, unless otherwise approved.",
                "Where I receive payments to cover invoices or wages I will pay these to my support team promptly.",
                "I will monitor my expenditure by checking my QUAVAVAN Funding Statement.",
                "If I spend my funds prior to the end of the funding period I will be responsible for covering the costs of supports until my new funding starts.",
            }),
        new DeclarationItem(
            Provider(organisation) + " will monitor submissions to ensure they meet the Purchasing Guidelines, however I am primarily responsible for the accuracy of claims",
            Array.Empty<string>()),
    };

    /// <summary>Who is named as monitoring the claims.</summary>
    public static string Provider(string? organisation) =>
        string.IsNullOrWhiteSpace(organisation) ? NoName : organisation.Trim();
}
