namespace Raldalio.Core.Logging;

using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
///     The identifier each message line carries for one sign in, in every log: the same text in
///     both places, so a session can be drawn out of a shared file.
/// </summary>
public static class SessionLogId {
    /// <summary>
    ///     Short, identifies a session among the other sessions sharing one file.
    ///     It is kept one way: a line says which session it was without saying whose it was.
    /// </summary>
    public static string For(string? sessionId) =>
        string.IsNullOrEmpty(sessionId)
            ? string.Empty
            : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sessionId)), 0, 6).ToLowerInvariant();
}
