namespace Raldalio.Core.Enums;

/// <summary>How a claim corrects an earlier one: not at all, moved to another authorisation, reversed, or overriding it.</summary>
public enum ClaimCorrection
{
    None,
    Move,
    Reverse,
    OverrideClaim,
}
