using System.Text.Json;

namespace Raldalio.Application.DTOs.Screens;

/// <summary>
/// Several screen parts answered in one response, keyed by part key.
/// </summary>
public sealed class ScreenBundleDto
{
    /// <summary>
    /// Keys compare ordinally, so part keys that differ only in case are separate entries.
    /// </summary>
    public Dictionary<string, ScreenPartDto> Parts { get; set; } =
        new(StringComparer.Ordinal);
}

/// <summary>
/// One part of a bundle: the route it answers, its status code and
/// its body, if any.
/// </summary>
public sealed class ScreenPartDto
{
    public string Route { get; set; } = string.Empty;

    public int Status { get; set; }

    /// <summary>
    /// Null when the part has no body; stays raw JSON so each part keeps its own shape.
    /// </summary>
    public JsonElement? Body { get; set; }
}
