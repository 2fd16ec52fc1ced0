using System;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Replay
{
    /// <summary>
    /// The staging tier for the item-receipts macro-family (user_notes, plan_policy_users_answers,
    /// plan_journal_requests): oversized wire bodies are stored as files, the receipt row carries only a
    /// pointer, and the replay engine assembles the body server-side. This class holds the PURE rules —
    /// names, expiry, verification, locking — so every decision is unit-testable without Oracle; the
    /// engine, the data access and the background service all defer to it.
    /// </summary>
    public static class StagedUploadRules
    {
        /// <summary>How long a staged upload stays redeemable; the owning receipt carries the same instant.</summary>
        public static readonly TimeSpan Life = TimeSpan.FromHours(24);
        /// <summary>Files younger than this are never deleted by the reap pass, whatever their receipt says.</summary>
        public static readonly TimeSpan PurgeGrace = TimeSpan.FromHours(1);
        /// <summary>The staging ledger table: one row per request_key, unique with it.</summary>
        public const string Table = "staged_uploads";
        /// <summary>The upload id header.</summary>
        public const string IdHeader = "X-Raldalio-Upload-Id";
        /// <summary>Optional lower-case-hex SHA-256 of the raw octets.</summary>
        public const string Sha256Header = "X-Raldalio-Sha256";
        /// <summary>The request key is part of file names and the response header: keep it tame.</summary>
        public const int MaxRequestKeyLength = 100;
        /// <summary>The default per-file size cap in bytes.</summary>
        public const long DefaultMaxBytes = 52_428_800;
        /// <summary>The uploader's soft size cap in bytes.</summary>
        public const long MostBytes = 30_000_000;
        /// <summary>The per-client lock name DBMS_LOCK.REQUEST is asked for.</summary>
        public static string LockName(Guid clientGuid) => "staged:" + clientGuid.ToString("D");
        /// <summary>The expiry for a row created at <paramref name="utc"/>, in UTC.</summary>
        public static DateTime ExpiresAt(DateTime utc) => utc + Life;
        /// <summary>
        /// True while a staged row is redeemable. A row AT its expires_at instant is dead.
        /// </summary>
        public static bool IsLive(DateTime expiresAtUtc, DateTime nowUtc) => expiresAtUtc > nowUtc;
        /// <summary>The reap cutoff: a file is purgeable once it is older than this, owned or not.</summary>
        public static DateTime PurgeCutoff(DateTime nowUtc) => nowUtc - PurgeGrace;
        /// <summary>A 64-character hex SHA-256, lower-cased, or null.</summary>
        public static string? ReadSha256(string? text)
        {
            // A missing header is not an error; null means "no hash supplied", and the same null
            // is returned for a malformed value.
            if (text is null) return null;
            string t = text.Trim();
            // The length is checked after trimming, so surrounding whitespace is tolerated but 63
            // or 65 hex characters are not.
            if (t.Length != 64) return null;
            // Uri.IsHexDigit accepts both cases; the result is lower-cased so it compares equal to
            // Sha256Of output.
            foreach (char c in t) if (!Uri.IsHexDigit(c)) return null;
            return t.ToLowerInvariant();
        }
        /// <summary>Lower-case hex SHA-256 of the bytes.</summary>
        public static string Sha256Of(ReadOnlySpan<byte> bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        /// <summary>
        /// True when the octets hash to <paramref name="sha256"/>. The compare is over fixed 32-byte
        /// digests, in constant time.
        /// </summary>
        public static bool Matches(ReadOnlySpan<byte> bytes, string sha256)
        {
            // SHA-256 digests are always 32 bytes, so a stack buffer avoids a heap allocation per
            // check.
            Span<byte> actual = stackalloc byte[32];
            SHA256.HashData(bytes, actual);
            byte[] expected;
            // FromHexString throws on odd length or a non-hex character; that malformed input
            // counts as a mismatch rather than an error.
            try { expected = Convert.FromHexString(sha256); }
            catch (FormatException) { return false; }
            // A well-formed hex string of the wrong length (for example 62 characters giving 31
            // bytes) is rejected here before the constant-time compare.
            return expected.Length == actual.Length && CryptographicOperations.FixedTimeEquals(actual, expected);
        }
        /// <summary>Constant-time hash comparison, case-normalised; FixedTimeEquals returns false for unequal lengths.</summary>
        public static bool SameHash(string a, string b)
            => CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(a.ToLowerInvariant()), Encoding.ASCII.GetBytes(b.ToLowerInvariant()));
        /// <summary>True for a usable explicit id: non-blank and within the length cap.</summary>
        public static bool IsClaimKey(string? requestKey)
            => !string.IsNullOrWhiteSpace(requestKey) && requestKey.Length <= MaxRequestKeyLength;
    }
}
