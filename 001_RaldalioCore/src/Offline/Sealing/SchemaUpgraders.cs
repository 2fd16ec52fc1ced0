using System.Text.Json.Nodes;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// The chain of steps that brings each document kind up to date, one schema
/// version at a time, in <i>memory</i> — an upgrade never writes the
/// document back; it returns a new document with the upgraded body.
/// </summary>
public sealed class SchemaUpgraders
{
    private readonly Dictionary<(string Kind, int FromVersion), Func<JsonNode, JsonNode>> _steps = new();

    /// <summary>
    /// The step that turns version <paramref name="fromVersion"/> of
    /// <paramref name="kind"/> into version <c>fromVersion + 1</c>. It
    /// receives the document's body and returns its new body; throw
    /// <see cref="SchemaUpgradeRefusedException"/> for input that the step
    /// deliberately refuses rather than guesses.
    /// </summary>
    public SchemaUpgraders Add(string kind, int fromVersion, Func<JsonNode, JsonNode> upgrade)
    {
        if (!SealedDocument.IsKind(kind))
        {
            throw new ArgumentException("Not a document kind.", nameof(kind));
        }
        if (fromVersion < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(fromVersion), "Schema versions start at 1.");
        }
        ArgumentNullException.ThrowIfNull(upgrade);
        // One step per kind and source version; a duplicate throws rather than silently replacing
        // the first.
        if (!_steps.TryAdd((kind, fromVersion), upgrade))
        {
            throw new InvalidOperationException($"{kind} already has a step from schema {fromVersion}.");
        }
        return this;
    }

    /// <summary>
    /// <paramref name="document"/> rewritten at <paramref name="currentVersion"/>,
    /// in memory. A document at <paramref name="currentVersion"/> comes back
    /// unchanged; one newer than the build reads, or missing a step on the
    /// way there, is refused before any step runs.
    /// </summary>
    public SealResult<SealedDocument> Upgrade(SealedDocument document, int currentVersion)
    {
        ArgumentNullException.ThrowIfNull(document);
        if (currentVersion < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(currentVersion), "Schema versions start at 1.");
        }
        // Same version returns the very instance given, with no parse or rewrite.
        if (document.SchemaVersion == currentVersion)
        {
            return SealResult<SealedDocument>.Ok(document);
        }
        if (document.SchemaVersion > currentVersion)
        {
            return SealResult<SealedDocument>.Fail(
                SealFailure.UnknownVersion,
                $"{document.Kind} is in schema {document.SchemaVersion}, newer than the {currentVersion} this build reads");
        }
        // Every step is checked to exist before any runs, so a gap refuses without doing half an
        // upgrade. From 2 to 5 needs steps from 2, 3 and 4.
        for (var v = document.SchemaVersion; v < currentVersion; v++)
        {
            if (!_steps.ContainsKey((document.Kind, v)))
            {
                return SealResult<SealedDocument>.Fail(
                    SealFailure.UnknownVersion,
                    $"{document.Kind} has no upgrader from schema {v}");
            }
        }

        var node = document.ReadNode();
        for (var v = document.SchemaVersion; v < currentVersion; v++)
        {
            try
            {
                // Each step's output becomes the next step's input; only the final node is
                // written.
                node = _steps[(document.Kind, v)](node);
            }
            catch (SchemaUpgradeRefusedException ex)
            {
                return SealResult<SealedDocument>.Fail(SealFailure.UpgradeRefused, $"{document.Kind} from schema {v}: {ex.Message}");
            }
            catch (Exception ex)
            {
                return SealResult<SealedDocument>.Fail(
                    SealFailure.Malformed,
                    $"the upgrader for {document.Kind} from schema {v} failed ({ex.GetType().Name})");
            }
        }
        try
        {
            // WithBody builds a new document; the original is left as it was.
            return SealResult<SealedDocument>.Ok(document.WithBody(currentVersion, node));
        }
        catch (Exception ex)
        {
            return SealResult<SealedDocument>.Fail(
                SealFailure.Malformed,
                $"the upgraded {document.Kind} could not be written ({ex.GetType().Name})");
        }
    }
}

/// <summary>
/// Thrown by an upgrader from inside a step: input that the step
/// deliberately refuses rather than guesses.
/// </summary>
public sealed class SchemaUpgradeRefusedException : Exception
{
    public SchemaUpgradeRefusedException(string message) : base(message)
    {
    }
}
