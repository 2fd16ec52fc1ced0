using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// The contents of a sealed file: a <see href="https://json.org/">JSON</see> body with the
/// kind, the schema version of the body and the version of the software that wrote it kept
/// beside it.
/// </summary>
/// <remarks>
/// <para>
/// The wrapper exists for three attacks that sealing alone does not stop. A valid file written
/// under another name must not be read as this one, so anything that reads a sealed file
/// checks its <see cref="Kind"/>; a file must not be read by a build it postdates, so its
/// <see cref="SchemaVersion"/> is checked; and a body that fails to validate must not reach
/// the file it would have replaced, so its <see cref="WriterVersion"/> is kept so that what
/// wrote it can be found. None of these is security, and none of them is checked by the
/// sealing: a caller that skips them has sealed well and protected nothing, so a
/// <c>SealedRepository&lt;T&gt;</c> must refuse a valid seal under the wrong kind, a build that
/// does not recognise the schema, and a writer that did not stamp itself.
/// </para>
/// <para>
/// The body is copied in rather than retained, so a document is held as its own bytes rather
/// than as a <see cref="JsonElement"/> into someone else's buffer. The deepest body this type
/// seals is one level short of the deepest wrapper it reads: sealing a body
/// <see cref="MaxBodyDepth"/> levels deep writes a wrapper one level deeper, which still reads.
/// </para>
/// </remarks>
public sealed class SealedDocument
{
    /// <summary>
    /// The longest kind: a file's identity is read before any integrity check, so nothing may
    /// claim one longer than this.
    /// </summary>
    public const int MaxKindLength = 64;

    /// <summary>
    /// The longest writer version, for the same reason as <see cref="MaxKindLength"/>.
    /// </summary>
    public const int MaxWriterLength = 64;

    // The deepest a wrapper is read: one deeper than any body this library seals, so a
    // sealed file cannot nest without bound.
    private const int MaxDepth = 128;

    // The deepest top-level value this library will seal. It is one short of MaxDepth because
    // the wrapper adds a level: sealing a body of depth 127 writes the wrapper to 128, which
    // reads; sealing one of depth 128 would write it to 129, which the reader rejects. Rather
    // than let a document that sealed fail to open, building a deeper one is refused up front.
    /// <summary>
    /// The deepest body this library will seal: one level less than a wrapper may go, because
    /// nesting the body one deeper than this writes a wrapper too deep to open.
    /// </summary>
    public const int MaxBodyDepth = 127;

    // The buffer holding the body. A document made by FromJson, Create or WithBody owns a
    // buffer that is the body; one read back from an envelope holds the decompressed wrapper,
    // wiped through Wipe, and the body is that wrapper's value in it.
    private readonly byte[] _buffer;
    private readonly int _bodyStart;
    private readonly int _bodyLength;

    private SealedDocument(string kind, int schemaVersion, string writerVersion,
        byte[] buffer, int bodyStart, int bodyLength)
    {
        Kind = kind;
        SchemaVersion = schemaVersion;
        WriterVersion = writerVersion;
        _buffer = buffer;
        _bodyStart = bodyStart;
        _bodyLength = bodyLength;
    }

    /// <summary>The kind of document this is, which a reader checks before it trusts the body.</summary>
    public string Kind { get; }

    /// <summary>
    /// The schema version of <see cref="Body"/>, so that a file can be sealed before a later
    /// version, migrated by the one that wrote it, and rejected rather than misread by one that
    /// does not.
    /// </summary>
    public int SchemaVersion { get; }

    /// <summary>
    /// The version of the software that wrote this, kept so a sealed file that fails its own
    /// validation can be recovered by whatever build can read it rather than lost by the one
    /// that wrote it.
    /// </summary>
    public string WriterVersion { get; }

    /// <summary>The body: one complete JSON value.</summary>
    public ReadOnlyMemory<byte> Body =>
        _buffer.AsMemory(_bodyStart, _bodyLength);

    /// <summary>
    /// Builds a document from a value of a serialisable type, serialised with options that fix
    /// the names and rounding through time, which is what makes two files of one state byte
    /// equal.
    /// </summary>
    /// <typeparam name="T">The type to serialise as the body: not object, so one cannot be defaulted by mistake.</typeparam>
    /// <param name="kind">Lower case: a letter, then letters, digits, dots and hyphens, at most 64.</param>
    /// <param name="schemaVersion">From 1.</param>
    /// <param name="writerVersion">1 to 64 of letters, digits, dot, plus, underscore and hyphen.</param>
    /// <param name="body">The value; <c>null</c> stores the body <c>null</c>, which <see cref="Read{T}"/> returns as the default.</param>
    /// <param name="options">The serialiser's options, or the library default.</param>
    /// <exception cref="ArgumentException">A name is not in the allowed form.</exception>
    public static SealedDocument Create<T>(string kind, int schemaVersion, string writerVersion,
        T? body, JsonSerializerOptions? options = null) =>
        FromJson(kind, schemaVersion, writerVersion,
            JsonSerializer.SerializeToUtf8Bytes(body, options ?? JsonSerializerOptions.Web));

    /// <summary>
    /// Builds a document whose body is JSON already written as UTF-8.
    /// </summary>
    /// <param name="utf8Json">Exactly one JSON value, compact or not, and not empty.</param>
    /// <inheritdoc cref="Create{T}(string, int, string, T, JsonSerializerOptions)"/>
    public static SealedDocument FromJson(string kind, int schemaVersion, string writerVersion,
        ReadOnlySpan<byte> utf8Json)
    {
        // A kind is checked first because it is what a reader compares before trusting the body;
        // an empty, null or over-long kind is refused here rather than written into a file no
        // reader would accept.
        if (!IsKind(kind))
            throw new ArgumentException($"A kind is lower case: a letter, then a-z, 0-9, dots and hyphens, at most {MaxKindLength}.", nameof(kind));
        // Zero and negative versions are refused so that the reader's rule, a schema of at least
        // 1, holds for everything this library seals.
        if (schemaVersion < 1)
            throw new ArgumentOutOfRangeException(nameof(schemaVersion), "Schema versions start at 1.");
        if (!IsWriter(writerVersion))
            throw new ArgumentException($"A writer version is 1 to {MaxWriterLength} of 0-9, A-Z, a-z, dot, plus, underscore and hyphen.", nameof(writerVersion));
        // Leading and trailing whitespace are allowed around the one value, but a second value,
        // trailing text or an empty span is refused; start and length mark the value without that
        // whitespace.
        if (!TryFindOneJsonValue(utf8Json, out var start, out var length))
            throw new ArgumentException("The body is not one complete JSON value.", nameof(utf8Json));

        // Copied out so the document owns its bytes and the caller may reuse or clear its span
        // afterwards.
        var body = utf8Json.Slice(start, length).ToArray();

        return new SealedDocument(kind, schemaVersion, writerVersion, body, 0, body.Length);
    }

    /// <summary>
    /// Deserialises the body into a type the body's own version of the model knows.
    /// </summary>
    public T? Read<T>(JsonSerializerOptions? options = null) =>
        JsonSerializer.Deserialize<T>(Body.Span, options ?? JsonSerializerOptions.Web);

    /// <summary>
    /// Reads the body into a node that can be changed, which is how an older body is taken to
    /// the current schema by the step that wrote it rather than by guessing at it.
    /// </summary>
    /// <remarks>
    /// Kept at the depth this library seals rather than at that of a wrapper that was read:
    /// otherwise a node one level deeper could be read and would write back as a wrapper too
    /// deep to open. A body that is itself deeper than <see cref="MaxBodyDepth"/> stops here.
    /// </remarks>
    public JsonNode ReadNode() =>
        JsonNode.Parse(Body.Span, documentOptions: new JsonDocumentOptions { MaxDepth = MaxBodyDepth })!;

    /// <summary>
    /// A copy of this document with another schema version and body, written out from the node
    /// so that it keeps nothing of the original buffer.
    /// </summary>
    internal SealedDocument WithBody(int schemaVersion, JsonNode? body)
    {
        byte[] edited;
        if (body is null)
        {
            // A null body is stored as the JSON literal null, which Read returns as the default of
            // its type.
            edited = "null"u8.ToArray();
        }
        else
        {
            // Written at the depth this library seals rather than the default: the envelope
            // reads the wrapper back one level deeper, so a deeper body would seal and then fail
            // to open.
            var buffer = new ArrayBufferWriter<byte>(Body.Length + 8 * 1024);
            // The writer's buffer holds a plaintext copy of the body, so it is cleared on every
            // path, including a body that exceeds the depth and throws.
            try
            {
                using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { MaxDepth = MaxBodyDepth }))
                    body.WriteTo(writer);
                // Copied out before the clear below, which would otherwise empty what the document
                // keeps.
                edited = buffer.WrittenSpan.ToArray();
            }
            finally
            {
                buffer.Clear();
            }
        }
        // Kind and writer version are kept from this document; only the schema and body change, so
        // a migrated file keeps its identity.
        return new SealedDocument(Kind, schemaVersion, WriterVersion, edited, 0, edited.Length);
    }

    /// <summary>Writes the wrapper around this document body, which is what gets sealed.</summary>
    internal void WriteWrapper(IBufferWriter<byte> output)
    {
        // The wrapper's object adds one level to the body, so a body at MaxBodyDepth writes a
        // wrapper at exactly MaxDepth.
        using var writer = new Utf8JsonWriter(output, new JsonWriterOptions { MaxDepth = MaxDepth });

        writer.WriteStartObject();
        writer.WriteString("kind", Kind);
        writer.WriteNumber("schema", SchemaVersion);
        writer.WriteString("writer", WriterVersion);
        writer.WritePropertyName("body");
        // Written raw without validation because every constructor path has already proved the
        // body one complete value: FromJson parsed it, WithBody wrote it from a node, and
        // TryReadWrapper skipped over it.
        writer.WriteRawValue(Body.Span, skipInputValidation: true);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Reads a wrapper this library wrote, returning a document whose buffer is the decrypted
    /// bytes it was given, which are wiped through <see cref="Wipe"/>.
    /// </summary>
    internal static bool TryReadWrapper(byte[] json, out SealedDocument? document, out string reason)
    {
        document = null;
        string? kind = null;
        string? writer = null;
        int? schema = null;
        // Offsets are longs because the reader reports them as longs; they are narrowed only after
        // the wrapper has been accepted.
        long bodyStart = -1, bodyEnd = -1;

        try
        {
            var reader = new Utf8JsonReader(json, new JsonReaderOptions { MaxDepth = MaxDepth });

            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
            {
                reason = "the contents are not a JSON object";
                return false;
            }

            // The loop stops at the first token that is not a property name, which in a
            // well-formed object is its EndObject.
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                var name = reader.GetString();
                if (!reader.Read())
                {
                    reason = "the contents end inside the wrapper";
                    return false;
                }

                switch (name)
                {
                    // A member seen twice, or of the wrong JSON type, falls through to the default
                    // and rejects the whole wrapper, so no reader can pick a different copy of a
                    // repeated member.
                    case "kind" when kind is null && reader.TokenType == JsonTokenType.String:
                        kind = reader.GetString();
                        break;
                    // A schema that does not fit in an int, or has a fraction, fails TryGetInt32
                    // and is rejected the same way.
                    case "schema" when schema is null && reader.TokenType == JsonTokenType.Number
                        && reader.TryGetInt32(out var value):
                        schema = value;
                        break;
                    case "writer" when writer is null && reader.TokenType == JsonTokenType.String:
                        writer = reader.GetString();
                        break;
                    // Only the body's span is recorded; Skip walks over it so it is bounded by
                    // MaxDepth but never materialised.
                    case "body" when bodyStart < 0:
                        bodyStart = reader.TokenStartIndex;
                        reader.Skip();
                        // BytesConsumed after Skip is the offset just past the body's last token,
                        // so bodyEnd minus bodyStart is the body's length.
                        bodyEnd = reader.BytesConsumed;
                        break;
                    default:
                        reason = "the wrapper has a member that is unknown, repeated or of the wrong type";
                        return false;
                }
            }

            // Nothing may follow the one value, or a file could carry text no reader looks at.
            if (reader.TokenType != JsonTokenType.EndObject || reader.Read())
            {
                reason = "the contents do not end where the wrapper does";
                return false;
            }
        }
        catch (JsonException)
        {
            reason = "the contents are not valid JSON";
            return false;
        }

        // All four must be present: a wrapper missing its kind, its schema or its writer is
        // one that did not come from here, however well the rest of it reads.
        if (kind is null || schema is null || writer is null || bodyStart < 0)
        {
            reason = "the wrapper is missing a member";
            return false;
        }
        // Present is not enough: the values must be in the same form FromJson demands, so a read
        // document could be sealed again unchanged.
        if (!IsKind(kind) || schema < 1 || !IsWriter(writer))
        {
            reason = "the wrapper's kind, schema or writer is not in the allowed form";
            return false;
        }

        // The document keeps the decrypted buffer itself rather than a copy, which is why its Wipe
        // clears the plaintext of a read document.
        document = new SealedDocument(kind, schema.Value, writer, json,
            (int)bodyStart, (int)(bodyEnd - bodyStart));
        reason = string.Empty;
        return true;
    }

    /// <summary>Wipes the buffer, which for a document read back is the decrypted content.</summary>
    internal void Wipe() => CryptographicOperations.ZeroMemory(_buffer);

    internal static bool IsKind(string kind)
    {
        // The first character must be a lower-case letter, so a kind never starts with a digit,
        // dot or hyphen.
        if (string.IsNullOrEmpty(kind) || kind.Length > MaxKindLength
            || kind[0] is < 'a' or > 'z')
        {
            return false;
        }
        foreach (var c in kind)
        {
            if (c is not ((>= 'a' and <= 'z') or (>= '0' and <= '9') or '-' or '.'))
                return false;
        }
        return true;
    }

    private static bool IsWriter(string writer)
    {
        if (string.IsNullOrEmpty(writer) || writer.Length > MaxWriterLength)
            return false;
        foreach (var c in writer)
        {
            if (c is not ((>= '0' and <= '9') or (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or '.' or '+' or '_' or '-'))
                return false;
        }
        return true;
    }

    /// <summary>True for a document whose entire contents are one valid JSON value, which is
    /// all a body is, and the only body this library seals.</summary>
    private static bool TryFindOneJsonValue(ReadOnlySpan<byte> utf8Json, out int start, out int length)
    {
        start = length = 0;
        try
        {
            // No deeper than a body may be, so a sealed document's body reads where it was
            // sealed.
            var reader = new Utf8JsonReader(utf8Json, new JsonReaderOptions { MaxDepth = MaxBodyDepth });
            if (!reader.Read())
                return false;
            start = (int)reader.TokenStartIndex;
            reader.Skip();
            // BytesConsumed after Skip is the end of the value, so length excludes any whitespace
            // before it.
            length = (int)reader.BytesConsumed - start;
            // A further token means a second value; trailing whitespace alone reads as the end and
            // is accepted.
            return !reader.Read();
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
