namespace Raldalio.Client.Offline.Copy;

/// <summary>The copy list state values its users name.</summary>
public enum CopyListState
{
    NotKnown,
    On,
    Off,
}
