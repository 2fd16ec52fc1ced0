using System.Collections.Generic;

namespace Raldalio.Core.Forms;

/// <summary>One prepared change to prefill into a form step. Form-agnostic bag of
/// overrides: Map lists "this form field -> change to this value" pairs; the rest
/// narrow the step choice (whom / which property type) or load an upload.</summary>
public sealed record FormStepAction
{
    /// <summary>
    /// Starts as an empty string, not null.
    /// </summary>
    public string Kind { get; init; } = "";
    /// <summary>
    /// Defaults to an empty map, never null, so an action with no pairs changes no fields.
    /// </summary>
    public Dictionary<string, string> Map { get; init; } = new();
    public List<FormWho> Who { get; init; } = new();
    /// <summary>
    /// Null leaves the property type unnarrowed; only a set value restricts the step choice.
    /// </summary>
    public int? PropertyTypeId { get; init; }
    public string? Label { get; init; }
    public string? Text { get; init; }
    public int? CategoryId { get; init; }
    public int? Days { get; init; }
    public string? FileCategory { get; init; }
    public bool Preset { get; init; }
}
