namespace Raldalio.Core.Roster;

/// <summary>Who withdrew a cancelled appointment.</summary>
public enum ApptCancelledBy : byte
{
    /// <summary>The client agreed, or the client's own arrangement fell through.</summary>
    Client = 1,
    /// <summary>The organisation — rostered by mistake, or work that fell through for another reason.</summary>
    Organisation = 2,
    Office = Organisation,
}
