/*
 * An offboarding check's state; Pending aliases Open, which is the zero default.
 */
namespace Raldalio.Core.People;

public enum OffboardingCheckState
{
    Open = 0,
    Done = 1,
    NotNeeded = 2,
    Pending = Open,
}
