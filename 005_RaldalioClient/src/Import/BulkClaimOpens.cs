namespace Raldalio.Client.Import;

/// <summary>The bulk claim opens values its users name.</summary>
public enum BulkClaimOpens
{
    Nothing,
    MatchClient,
    ChooseAuthorisation,
    Form,
    Funding,
    Match = MatchClient,
    Choose = ChooseAuthorisation,
    Client = Funding,
}
