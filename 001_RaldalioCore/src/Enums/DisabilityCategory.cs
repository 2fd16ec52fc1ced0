/*
 * Holds two separate scales, a four-way disability category and a ten-way disability type.
 */
namespace Raldalio.Core.Enums;

public enum DisabilityCategory
{
    Physical = 1,
    Intellectual = 2,
    Sensory = 3,
    Neurodivergent = 4
}

public enum DisabilityType
{
    /// <summary>
    /// Shared names carry different numbers here, for example Intellectual is 2 in the category and
    /// 3 in the type, so never cast one to the other.
    /// </summary>
    Physical = 1,
    Sensory = 2,
    Intellectual = 3,
    Learning = 4,
    Neurodevelopmental = 5,
    Psychosocial = 6,
    Neurological = 7,
    ChronicIllness = 8,
    Communication = 9,
    SocialBehavioural = 10
}
