namespace Raldalio.Client.Profile;

/// <summary>The supersede kind values its users name.</summary>
public enum SupersedeKind
{
    None,
    AlreadyRecorded,
    Supersedes,
    Refused,
    Block,
    Unchanged = AlreadyRecorded,
    NotApplicable = None,
    Replacing = Supersedes,
    Warn = Supersedes,
}
