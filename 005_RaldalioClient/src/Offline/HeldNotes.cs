using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline
{
    /// <summary>
    /// Whom an item note held on <b>this machine</b> was written about: the subject's id
    /// and what kind of user the subject is.
    /// </summary>
    public sealed record HeldNoteContext(int SubjectId, UserType SubjectKind);

    /// <summary>
    /// The readable description of the item a held note was written about, put next to
    /// the note when it is shown.
    /// </summary>
    public sealed record HeldItemSummary(string Text);

    /// <summary>
    /// A journal entry still held on this machine, with the fields a typed write
    /// carries.
    /// </summary>
    /// <param name="ObjectiveId">The goal the entry is written about.</param>
    /// <param name="EntryType">The journal entry type.</param>
    /// <param name="Content">The entry text.</param>
    /// <param name="ProgressMarkerId">The progress marker the entry records, if any.</param>
    /// <param name="MilestoneId">The milestone the entry records, if any.</param>
    /// <param name="WrittenAt">When the entry was recorded.</param>
    /// <param name="AppointmentId">The appointment the entry was written under, if it was one.</param>
    /// <param name="Photos">The photos the entry attaches.</param>
    public sealed record HeldJournalTyped(
        int ObjectiveId,
        int EntryType,
        string Content,
        int? ProgressMarkerId,
        int? MilestoneId,
        DateTime? WrittenAt,
        int? AppointmentId,
        IReadOnlyList<HeldJournalPhoto> Photos)
    {
        /// <summary>
        /// Whether the two entries are the same entry: every field is equal, and the
        /// photos are compared one by one, a missing list counting as an empty one.
        /// </summary>
        public bool SameAs(HeldJournalTyped other) =>
            other is not null
            && ObjectiveId == other.ObjectiveId
            && EntryType == other.EntryType
            && Content == other.Content
            && ProgressMarkerId == other.ProgressMarkerId
            && MilestoneId == other.MilestoneId
            && WrittenAt == other.WrittenAt
            && AppointmentId == other.AppointmentId
            && (Photos ?? Array.Empty<HeldJournalPhoto>()).SequenceEqual(other.Photos ?? Array.Empty<HeldJournalPhoto>());
    }

    /// <summary>
    /// One photo a held journal entry carries, as the bytes it holds, so the entry still
    /// has its photo when the write is finally replayed.
    /// </summary>
    /// <param name="Base64Data">The photo's bytes, base64-encoded.</param>
    /// <param name="FileName">The file name the photo arrived under.</param>
    /// <param name="ContentType">The picture's MIME type.</param>
    public sealed record HeldJournalPhoto(string Base64Data, string FileName, string ContentType);

    /// <summary>
    /// Identifies the client a held journal entry belongs to.
    /// </summary>
    public sealed record HeldJournalContext(int ClientId);

    /// <summary>
    /// The sealing rules of a held item: how its name is blinded, and how the item and
    /// its parts are sealed into and opened from envelopes.
    /// </summary>
    public static class HeldItemFormat
    {
        /// <summary>What a held note file's record is of.</summary>
        public const int RecordSchema = 1;

        /// <summary>The same for a note being <i>written</i>.</summary>
        public const int NoteAddSchema = 1;

        /// <summary>The same for a journal entry being written.</summary>
        public const int JournalAddSchema = 1;

        /// <summary>The name a scope is held under, through the one blinding there is.</summary>
        public static string Name(NamingHasher naming, string scope)
        {
            ArgumentNullException.ThrowIfNull(naming);

            // The same scope always gives the same name under the same hasher, which is what lets
            // a held item be found again without storing its scope in the clear.
            return naming.FileName(HashPurpose.ItemScope, scope);
        }

        /// <summary>
        /// Seals one part of an item as its own envelope, bound to the part's path.
        /// </summary>
        /// <param name="itemId">The item the part belongs to.</param>
        /// <param name="part">The part within the item, as <see cref="CopyPaths.ItemPart"/> names it.</param>
        /// <param name="kind">What the part is of, so opening can refuse a mislabelled one.</param>
        /// <param name="schemaVersion">The version of what <paramref name="body"/> is.</param>
        /// <param name="writerVersion">What wrote it, kept for diagnostics.</param>
        /// <param name="body">The part's content.</param>
        /// <param name="key">The content key the part is sealed under.</param>
        /// <param name="scope">The scope the part is carried under.</param>
        public static string SealPart<T>(Guid itemId, string part, string kind, int schemaVersion,
            string writerVersion, T body, ContentKey key, SealScope scope)
        {
            // The path the part is bound to comes from the item id and the part name, so opening
            // must be given the same two to succeed.
            var path = CopyPaths.ItemPart(itemId, part);

            // The envelope bytes are turned into base64 so the part can be carried as text;
            // opening undoes this before checking the envelope.
            return Convert.ToBase64String(SealedEnvelope.Seal(
                SealedDocument.Create(kind, schemaVersion, writerVersion, body), key, scope.At(path)));
        }

        /// <summary>Opens one part sealed as <see cref="SealPart{T}"/> sealed it.</summary>
        /// <param name="itemId">The item the part belongs to.</param>
        /// <param name="part">The part within the item.</param>
        /// <param name="expectedKind">The kind the part must be of, or opening is refused.</param>
        /// <param name="sealedBase64">The part as a string of base64.</param>
        /// <param name="keys">The source of content keys.</param>
        /// <param name="scope">The scope the part is expected to be carried under.</param>
        /// <returns>The part's envelope, or why it could not be opened.</returns>
        public static SealResult<SealedDocument> OpenPart(Guid itemId, string part, string expectedKind,
            string sealedBase64, IContentKeySource keys, SealScope scope)
        {
            ArgumentNullException.ThrowIfNull(keys);

            byte[] bytes;

            try
            {
                // A null string is read as empty rather than thrown on, so a missing part reaches
                // the envelope as no bytes and fails there instead of here.
                bytes = Convert.FromBase64String(sealedBase64 ?? string.Empty);
            }
            catch (FormatException)
            {
                // Bad base64 is reported as malformed content, naming the part, rather than
                // escaping as an exception.
                return SealResult<SealedDocument>.Fail(SealFailure.Malformed,
                    "the item's " + part + " part is not base64");
            }

            // The path is rebuilt from the item id and part name exactly as sealing built it, so a
            // part moved to another item or renamed within one fails to open.
            var opened = SealedEnvelope.Open(bytes, keys, scope.At(CopyPaths.ItemPart(itemId, part)));

            // A part that opens under the right key and path but carries another kind is still
            // refused, so a part cannot be read as something it was not sealed as; failures from
            // opening pass through unchanged.
            return opened.Succeeded && opened.Value.Kind != expectedKind
                ? SealResult<SealedDocument>.Fail(SealFailure.Malformed,
                    "the item's " + part + " part is of kind " + opened.Value.Kind)
                : opened;
        }

        /// <summary>Seals a held note so that what finds it cannot read it.</summary>
        /// <param name="record">The note.</param>
        /// <param name="writerVersion">What wrote it, kept for diagnostics.</param>
        /// <param name="localKey">The content key the file is sealed under.</param>
        /// <param name="scope">The scope the note is written within.</param>
        /// <param name="path">Where the file will sit — seals the envelope to it.</param>
        public static byte[] Seal(HeldItemRecord record, string writerVersion, ContentKey localKey,
            SealScope scope, string path)
        {
            // The record is checked here; the key and scope are passed on as given.
            ArgumentNullException.ThrowIfNull(record);

            // The kind "item" and the record schema written here are what opening checks against,
            // so changing either makes earlier files unreadable.
            return SealedEnvelope.Seal(
                SealedDocument.Create("item", RecordSchema, writerVersion, record),
                localKey, scope.At(path));
        }

        /// <summary>Opens a file sealed as a note.</summary>
        public static SealResult<HeldItemRecord> Open(ReadOnlySpan<byte> file, IContentKeySource keys,
            SealScope scope, string path)
        {
            // The envelope is bound to the path it was sealed at, so opening a file copied to
            // another place fails.
            var opened = SealedEnvelope.Open(file, keys, scope.At(path));

            // A failure from the envelope keeps its own reason, only retyped to the record result.
            if (!opened.Succeeded) return opened.FailAs<HeldItemRecord>();

            // Kind is checked before the schema, so a file of another kind is named by its kind
            // rather than reported as an unknown version.
            if (opened.Value.Kind != "item")
                return SealResult<HeldItemRecord>.Fail(SealFailure.Malformed,
                    "the file is of kind " + opened.Value.Kind + ", not an item");

            // Only the one schema this build writes is read; any other version, older or newer, is
            // reported as newer so the file is left alone rather than misread.
            if (opened.Value.SchemaVersion != RecordSchema)
                return SealResult<HeldItemRecord>.Fail(SealFailure.NewerSchema,
                    $"the item is in schema {opened.Value.SchemaVersion}, which this build does not read");

            try
            {
                // Reading can throw when the body does not match the record's shape; that is
                // caught below and turned into a malformed result.
                var record = opened.Value.Read<HeldItemRecord>();

                // A body that reads as null is refused too, so a successful result always carries
                // a record.
                return record is null
                    ? SealResult<HeldItemRecord>.Fail(SealFailure.Malformed, "the item's record is empty")
                    : SealResult<HeldItemRecord>.Ok(record);
            }
            catch (System.Text.Json.JsonException)
            {
                return SealResult<HeldItemRecord>.Fail(SealFailure.Malformed,
                    "the item's record is not in the form schema 1 writes");
            }
        }

        /// <summary>Thirty days.</summary>
        public static readonly TimeSpan OldAfter = TimeSpan.FromDays(30);

        /// <summary>Sixty days.</summary>
        public static readonly TimeSpan TellFrom = TimeSpan.FromDays(60);

        /// <summary>Ninety days.</summary>
        public static readonly TimeSpan EndAfter = TimeSpan.FromDays(90);
    }
}
