using System.Text.Json;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// A client's service could not be ended. Carries a code so the interface can
/// show the words that belong to it rather than quoting the system.
/// </summary>
public sealed class ClientServiceEndException(string code, string message) : InvalidOperationException(message)
{
    /// <summary>
    /// A stable code the interface maps to its own words, kept apart from the message.
    /// </summary>
    public string Code { get; } = code;
}
