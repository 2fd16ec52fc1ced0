namespace Raldalio.Client.Import;

/// <summary>The bulk row opens values its users name.</summary>
public enum BulkRowOpens
{
    Nothing,
    Profile,
    MatchClient,
    Drawer,
    Line = Drawer,
    NominateClient = MatchClient,
    Person = Profile,
}
