namespace Raldalio.Client.Offline;

/// <summary>The write category values its users name.</summary>
public enum WriteCategory
{
    P,
    M,
    T,
    O,
    A,
    Unmapped,
}
