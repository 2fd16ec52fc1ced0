using System.Net;
using Raldalio.Core.Modules;

namespace Raldalio.Client;

/// <summary>
/// A call to Raldalio that came back as a failure: the words to show, the status, and the
/// server's own code, module and correlation id where it sent them.
/// </summary>
public class ApiException : Exception
{
    public ApiException(
        string message,
        string? correlationId = null,
        HttpStatusCode? statusCode = null,
        bool isRefusal = false,
        string? errorCode = null,
        Exception? innerException = null)
        : base(message, innerException)
    {
        CorrelationId = correlationId;
        StatusCode = statusCode;
        IsRefusal = isRefusal;
        ErrorCode = errorCode;
    }

    /// <summary>The id the server logged this failure under, where it gave one.</summary>
    public string? CorrelationId { get; }

    /// <summary>The HTTP status of the answer, where there was one.</summary>
    public HttpStatusCode? StatusCode { get; }

    /// <summary>The server refused on purpose (a 4xx with its own reason), rather than failing.</summary>
    public bool IsRefusal { get; }

    /// <summary>The server's code for the failure, for callers to switch on.</summary>
    public string? ErrorCode { get; }

    /// <summary>The part of Raldalio the answer names, for a module that is switched off.</summary>
    public string? Module { get; init; }

    /// <summary>The refusal of a part of Raldalio that is switched off.</summary>
    public bool IsModuleOff => ModuleOff.IsRefusalCode(ErrorCode);

    /// <summary>The line shown to the user.</summary>
    public virtual string UserMessage => Message;

    /// <summary>The same failure, said in the caller's words.</summary>
    public ApiException InWords(string sentence)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sentence);
        return new ApiException(sentence, CorrelationId, StatusCode, IsRefusal, ErrorCode, this) { Module = Module };
    }
}
