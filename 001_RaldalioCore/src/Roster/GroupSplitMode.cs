namespace Raldalio.Core.Roster;

/// <summary>The rule the hours field passes to the group rule.</summary>
public enum GroupSplitMode : byte
{
    /// <summary>
    /// These values match GroupShareSplit's Even and ByHours.
    /// </summary>
    Even = 1,
    ByHours = 2
}
