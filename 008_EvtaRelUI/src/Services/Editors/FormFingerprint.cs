using System.Text.Json;

namespace EvtaRel.UI.Services.Editors;

/// <summary>
/// A stable text form of an editor's state, for asking whether it has changed since a point in
/// time.
/// </summary>
/// <remarks>
/// Serialised rather than compared by reference because the edit forms are classes without
/// value equality, and because editing a field away again is not editing it at all. Public
/// properties and public fields are both included.
/// </remarks>
public static class FormFingerprint
{
    private static readonly JsonSerializerOptions Options = new() { IncludeFields = true };

    /// <summary>
    /// Null yields an empty string, so a null form compares equal only to another null form. The
    /// runtime type is used so that derived-class members are serialised too.
    /// </summary>
    public static string Of(object? form) =>
        form is null ? "" : JsonSerializer.Serialize(form, form.GetType(), Options);

    /// <summary>The fingerprint of a form held in several fields: each part in turn.</summary>
    public static string Of(params object?[] parts) => JsonSerializer.Serialize(parts, Options);
}
