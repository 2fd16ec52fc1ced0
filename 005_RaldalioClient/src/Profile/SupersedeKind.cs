namespace Raldalio.Client.Profile;

/// <summary>The supersede kind values its users name.</summary>
public enum SupersedeKind
{
    AlreadyRecorded,
    Supersedes,
    Unchanged,
    NotApplicable,
}
