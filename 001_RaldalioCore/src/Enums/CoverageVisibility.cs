/*
 * Two visibility settings for coverage, starting at one, so a default zero names neither.
 */
namespace Raldalio.Core.Enums;

public enum CoverageVisibility
{
    Open = 1,
    DirectOnly = 2
}
