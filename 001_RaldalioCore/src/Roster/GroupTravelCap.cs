namespace Raldalio.Core.Roster;

/// <summary>
/// How the rostered travel cap on a clients-together booking is read.
/// </summary>
public enum GroupTravelCap : byte
{
    /// <summary>The amount is for the whole booking.</summary>
    WholeGroup = 1,
    /// <summary>Each client's share is what is charged.</summary>
    PerClientShare = 2,
    /// <summary>No cap at all.</summary>
    NoCap = 3,
    Never = NoCap,
    PerClient = PerClientShare,
    EachClient = PerClientShare,
    None = NoCap,
}
