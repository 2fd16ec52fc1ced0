using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Plan;

/// <summary>
/// The assessment's content token: a hash of what an assessment holds, so that a change may be judged
/// by whether the content has changed since it was read.
///
/// What is hashed leaves out the keys the record keeps about being open or locked (see
/// <see cref="Volatile"/>), and treats a null value, an empty object and an empty array as absent.
/// </summary>
public static class AssessmentContentToken
{
    /// <summary>
    /// The version of this scheme, which the token is labelled with.
    /// </summary>
    public const string Version = "a1";

    /// <summary>The labelled content token of an assessment.</summary>
    public static string Of(PlanAssessmentDto assessment) => $"{Version}:{Hash(assessment)}";

    /// <summary>Whether a token is of this scheme.</summary>
    public static bool IsThisVersion(string? token) =>
        token is not null && token.StartsWith($"{Version}:", StringComparison.Ordinal);

    /// <summary>
    /// The keys left out of the hash.
    /// </summary>
    public static IReadOnlySet<string> Volatile { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        nameof(PlanAssessmentDto.LockedById),
        nameof(PlanAssessmentDto.LockedByName),
        nameof(PlanAssessmentDto.LockedAt),
        nameof(PlanAssessmentDto.IsViewOnly),
        nameof(PlanAssessmentDto.Acts),
        nameof(PlanAssessmentDto.Previous),
    };

    /// <summary>
    /// Renaming a DTO property changes every token, because the serialised names are hashed.
    /// </summary>
    public static string Hash(PlanAssessmentDto assessment)
    {
        // Any other serialised shape hashes as an empty object.
        var document = JsonSerializer.SerializeToNode(assessment) as JsonObject ?? new JsonObject();
        foreach (var key in Volatile)
            document.Remove(key);

        // A content with nothing left after canonicalising hashes the empty string, so all such
        // contents share one token.
        var canonical = Canonical(document)?.ToJsonString() ?? string.Empty;
        // Uppercase hex of SHA-256: 64 characters, plus the "a1:" label well within
        // MaxTokenLength.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
    }

    /// <summary>
    /// A canonical copy, with object keys ordinal-sorted: null, an empty object and an empty array are
    /// each no value at all and are dropped from objects; inside an array they are kept as null.
    /// </summary>
    private static JsonNode? Canonical(JsonNode? node) => node switch
    {
        JsonObject obj => new JsonObject(obj
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => KeyValuePair.Create(p.Key, Canonical(p.Value)))
                .Where(p => p.Value is not null))
            is { Count: > 0 } sorted ? sorted : null,
        JsonArray arr => new JsonArray(arr.Select(Canonical).Select(v => v as JsonNode ?? JsonValue.Create((string?)null)).ToArray()) is { Count: > 0 } sorted ? sorted : null,
        null => null,
        _ => JsonNode.Parse(node.ToJsonString()),
    };
}
