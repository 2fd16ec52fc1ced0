using System.Text.Json.Serialization;

namespace Raldalio.Application.DTOs.Common;

/// <summary>
/// The standard reply with data. Fail leaves Data at its default, so a caller should check
/// IsSuccess before reading it.
/// </summary>
public record ApiResponse<T>(
    bool IsSuccess,
    T? Data,
    string? Message = null,
    string? ErrorCode = null,
    string? CorrelationId = null)
{
    public static ApiResponse<T> Ok(T data) => new(true, data);
    public static ApiResponse<T> Fail(string message, string? code = null) => new(false, default, message, code);

    /// <summary>
    /// Optional, so an error built anywhere that has not yet been given it still reads.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Module { get; init; }

    /// <summary>The body's "error" text, where an error answer gives one.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Error { get; init; }

    /// <summary>The problem an error answer names beside its message.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ApiProblem? Problem { get; init; }
}

/// <summary>
/// The same reply shape for calls that return no data.
/// </summary>
public record ApiResponse(
    bool IsSuccess,
    string? Message = null,
    string? ErrorCode = null,
    string? CorrelationId = null)
{
    public static ApiResponse Ok() => new(true);
    public static ApiResponse Fail(string message, string? code = null) => new(false, message, code);

    /// <summary>
    /// Left out of the JSON entirely while null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Module { get; init; }
}
