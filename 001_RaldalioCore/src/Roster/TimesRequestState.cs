/*
 * Where a request for times stands; Open aliases Asked.
 */
namespace Raldalio.Core.Roster;

public enum TimesRequestState : byte
{
    Asked = 1,
    Answered = 2,
    Accepted = 3,
    Cancelled = 4,
    Open = Asked,
}
