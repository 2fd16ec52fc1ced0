/*
 * Assessment lifecycle states; Draft is zero, so the default value is Draft.
 */
namespace Raldalio.Core.Enums;

public enum HazardAssessmentStatus
{
    Draft = 0,
    Current = 1,
    Superseded = 2,
    Invalidated = 3
}
