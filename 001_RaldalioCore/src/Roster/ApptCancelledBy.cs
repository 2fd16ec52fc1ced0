namespace Raldalio.Core.Roster;

/// <summary>Who withdrew a cancelled appointment (B21, part-2D Decisions 2D.14 and 2D.15 clause 9).</summary>
public enum ApptCancelledBy : byte
{
    /// <summary>The client agreed, or the client's own arrangement fell through.</summary>
    Client = 1,
    /// <summary>The organisation — rostered by mistake, or work that fell through for another reason.</summary>
    Organisation = 2,
    Office = Organisation,
}
