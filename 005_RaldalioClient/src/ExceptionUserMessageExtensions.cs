using System;

namespace Raldalio.Client;

/// <summary>
/// Turns caught exceptions into wording for forms, deciding between server text and a connectivity
/// clause.
/// </summary>
public static class ExceptionUserMessageExtensions
{
    /// <summary>
    /// The line to write a caught error onto the form with: the
    /// <see cref="ApiException.UserMessage"/> for an API error, otherwise the exception's own message.
    /// </summary>
    public static string ToUserMessage(this Exception ex)
    {
        return ex is ApiException api ? api.UserMessage : ex.Message;
    }

    /// <summary>
    /// A clause for the already-formed sentence the caller is saying: the connectivity clause
    /// followed by a full stop for a connectivity error, otherwise the user message.
    /// </summary>
    public static string ToClause(this Exception ex)
    {
        // A connectivity clause carries no full stop of its own, so one is added here to match the
        // user message, which is used whole.
        return ex is ConnectivityException c
            ? c.Clause + "."
            : ex.ToUserMessage();
    }

    /// <summary>
    /// Whether this is a connectivity error whose outcome is unknown, so the request may have
    /// reached the server. False for every other exception.
    /// </summary>
    public static bool MayHaveLanded(this Exception ex)
    {
        ConnectivityException? c = ex as ConnectivityException;
        // Only OutcomeUnknown counts; other connectivity kinds mean the request was not sent, so
        // resending cannot duplicate it.
        return c != null && c.Kind == ConnectivityKind.OutcomeUnknown;
    }

    /// <summary>
    /// " in a few minutes" where the answer may still arrive, otherwise an empty string.
    /// </summary>
    public static string LookWhen(this Exception ex)
    {
        // Keyed to MayStillLand, not to Kind, so it can differ from MayHaveLanded; the leading
        // space lets callers append it directly.
        return ex is ConnectivityException c && c.MayStillLand ? " in a few minutes" : string.Empty;
    }

    /// <summary>
    /// Whether this exception is an API error that the server marked as a refusal.
    /// </summary>
    public static bool IsRefusal(this Exception ex)
    {
        return ex is ApiException api && api.IsRefusal;
    }
}
