namespace Raldalio.Core;

/// <summary>Who, of those an alert reaches today, does not get it.</summary>
public enum AlertTodayExcept
{
    None,
    Administrators,
    ExitApprovers,
}
