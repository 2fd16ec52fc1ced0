using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Offline;

/// <summary>Words the check writes back and the checkout awaits.</summary>
public static class CopyGrantStatus
{
    /// <summary>
    /// Matched as an exact, case-sensitive word by both sides, so the two must stay identical.
    /// </summary>
    public const string Active = "Active";
}
