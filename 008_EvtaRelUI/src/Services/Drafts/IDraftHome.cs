namespace EvtaRel.UI.Services.Drafts;

/// <summary>
/// The account's home organisation, where the head knows it: drafts kept before the
/// organisation was known move only to that one.
/// </summary>
public interface IDraftHome
{
    Guid? HomeTenantId { get; }
}
