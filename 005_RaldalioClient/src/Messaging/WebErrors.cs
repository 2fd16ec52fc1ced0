namespace Raldalio.Client.Messaging;

/// <summary>
/// The line a form shows for a call that failed.
/// </summary>
public static class WebErrors
{
    /// <summary>What the failure says to the person (<see cref="ExceptionUserMessageExtensions.ToUserMessage"/>),
    /// or <paramref name="otherwise"/> where it says nothing.</summary>
    public static string MessageOf(Exception ex, string otherwise) =>
        ex.ToUserMessage() is { } said && !string.IsNullOrWhiteSpace(said) ? said : otherwise;
}
