namespace Raldalio.Core.Houses;

/// <summary>
/// How bad a hazard is if it happens: small and easily handled (low), meaningful
/// (medium), serious or likely to do someone harm (high). One grain through all three kinds.
/// Low-to-high, so sorting the column sorts the meaning.
/// </summary>
public enum RiskLevel : byte
{
    /// <summary>Small, could be easily handled.</summary>
    Low = 1,
    /// <summary>Meaningful.</summary>
    Medium,
    /// <summary>Serious, could cause significant injury.</summary>
    High
}
