namespace Raldalio.Core.Diagnostics
{
    // Which version something went wrong in, and whether a version is at or past the one a fault
    // was fixed in. Versions are compared by their major, minor and build; a leading "v" and any
    // tail after '-', '+' or a space are left out, and so is the revision.
    public static class FaultFix
    {
        // The longest a version or a fixed-in version is stored as.
        public const int VersionMaxLength = 50;

        // The version reduced to the major, minor and build number. Null when it is absent, blank
        // or does not read as a version.
        public static Version Parse(string? text)
        {
            // Null and blank text both mean no version, so callers never need to catch a parse
            // failure.
            if (string.IsNullOrWhiteSpace(text)) return null;

            // Removes any run of leading "v" or "V" characters, so "v1.2" and "V1.2" both read as
            // "1.2".
            var run = text.Trim().TrimStart('v', 'V');
            var cut = run.IndexOfAny(['-', '+', ' ']);
            if (cut >= 0) run = run[..cut];

            return !Version.TryParse(run, out var parsed)
                ? null
                : new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0));
        }

        // Whether a version is at, or past, the one a record was fixed in. False when either does
        // not read as a version.
        public static bool IsBack(string? seenOn, string? fixedIn)
        {
            var seen = Parse(seenOn);
            var fixedPoint = Parse(fixedIn);

            return seen is not null && fixedPoint is not null
                && seen >= fixedPoint;
        }

        // The newest of the versions that is at or past the fixed-in version, or null when none is.
        public static string? BackOn(IEnumerable<string> versions, string? fixedIn)
        {
            // Versions compare by parsed value, not text, so "1.10" ranks above "1.9". Those that
            // do not parse are filtered out before sorting.
            return versions.Where(v => IsBack(v, fixedIn)).OrderByDescending(v => Parse(v)).FirstOrDefault();
        }
    }
}
