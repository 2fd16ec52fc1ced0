namespace Raldalio.Client.Profile;

/// <summary>The supersede kind values its users name.</summary>
public enum SupersedeKind
{
    None,
    AlreadyRecorded,
    Supersedes,
    Unchanged,
    NotApplicable,
    Refused,
    Replacing,
    Block,
    Warn,
}
