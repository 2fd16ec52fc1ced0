namespace Raldalio.Client.Offline;

/// <summary>The copy read outcome values its users name.</summary>
public enum CopyReadOutcome
{
    Found,
    Unreadable,
    NotInCopy,
}
