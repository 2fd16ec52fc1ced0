namespace Raldalio.Core.Enums;

/// <summary>What a session activity row records.</summary>
public enum ActivityType
{
    SignIn,
    SignOut,
    PageView,
    Action,
    TimedOut,
}
