using System.Reflection;
using System.Text.RegularExpressions;

namespace Raldalio.Client;

/// <summary>
/// The route a request reaches, as a low-cardinality template: literal segments kept,
/// segments with a value named as gaps. The templates are read from the string constants of
/// ApiEndpoints and its nested types; a path none of them matches is named by
/// <see cref="Fallback"/>.
/// </summary>
public static partial class RouteTemplate
{
    public const string None = "(none)";
    private const string ApiRoot = "api/";

    private static readonly Lazy<Dictionary<int, List<Template>>> Templates =
        new(Build);

    public static string For(Uri? uri)
    {
        if (uri is null)
        {
            return None;
        }

        string[] segments = ApiSegments(uri);
        if (segments.Length == 0)
        {
            return None;
        }

        if (Templates.Value.TryGetValue(segments.Length, out List<Template>? candidates))
        {
            Template? best = null;
            foreach (Template candidate in candidates)
            {
                // Among templates that match, the one with most literal segments wins; on a tie
                // the first built wins.
                if (candidate.Matches(segments) && (best is null || candidate.Literals > best.Literals))
                {
                    best = candidate;
                }
            }

            if (best is not null)
            {
                return best.Text;
            }
        }

        return Fallback(segments);
    }

    /// <summary>The '/api/...' segments of a path (a query is excluded) — an application's
    /// root may prefix the path, so the 'api' segment is found rather than assumed first.</summary>
    public static string[] ApiSegments(Uri uri)
    {
        string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
        // A relative URI keeps its query in OriginalString, so it is cut off here by hand.
        int query = path.IndexOfAny(['?', '#']);
        if (query >= 0)
        {
            path = path.Substring(0, query);
        }

        string[] all = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        int api = Array.FindIndex(all, (s) => s.Equals("api", StringComparison.OrdinalIgnoreCase));
        // With no 'api' segment, or 'api' already first, every segment is kept.
        return api <= 0 ? all : all[api..];
    }

    // A route the table cannot name: 'api/x' stands for 'api/x/...'; other value-bearing
    // paths are elided.
    private static string Fallback(string[] segments)
    {
        if (!segments[0].Equals("api", StringComparison.OrdinalIgnoreCase))
        {
            // Only a single lower-case word outside api/ is named; anything else becomes an
            // ellipsis so values do not enter the name.
            return segments.Length == 1 && Word().IsMatch(segments[0])
                ? segments[0].ToLowerInvariant() : "…";
        }

        if (segments.Length == 1)
        {
            return "api";
        }

        string root = Word().IsMatch(segments[1]) ? segments[1].ToLowerInvariant() : "…";
        // Example: 'api/orders/42/lines' unmatched gives 'api/orders/…'.
        return segments.Length == 2 ? ApiRoot + root : ApiRoot + root + "/…";
    }

    /// <summary>
    /// Collects every public literal string of ApiEndpoints and its public nested types that
    /// starts with 'api/', without query or fragment and trailing slash, grouped by segment
    /// count.
    /// </summary>
    private static Dictionary<int, List<Template>> Build()
    {
        var byCount = new Dictionary<int, List<Template>>();
        foreach (Type holder in new[] { typeof(ApiEndpoints) }
            .Concat(typeof(ApiEndpoints).GetNestedTypes(BindingFlags.Public)))
        {
            foreach (FieldInfo field in holder.GetFields(
                BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                if (!field.IsLiteral || field.FieldType != typeof(string)
                    || field.GetRawConstantValue() is not string value
                    || !value.StartsWith(ApiRoot, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Trailing slashes are dropped so the template's segment count matches a request
                // path split without empty entries.
                string path = value.Split('?', '#')[0].TrimEnd('/');
                var template = new Template(path);
                if (!byCount.TryGetValue(template.Length, out List<Template>? candidates))
                {
                    byCount[template.Length] = candidates = [];
                }

                candidates.Add(template);
            }
        }

        return byCount;
    }

    private sealed class Template
    {
        private readonly string?[] _segments;

        public Template(string text)
        {
            Text = text;
            _segments = [.. text.Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(ToSegment)];
            Literals = _segments.Count(s => s is not null);
        }

        public string Text { get; }

        public int Length => _segments.Length;

        public int Literals { get; }

        public bool Matches(string[] segments)
        {
            for (int i = 0; i < _segments.Length; i++)
            {
                // Gaps match any value; literals compare ignoring case.
                if (_segments[i] is { } literal
                    && !literal.Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A literal segment stays as it is; a segment holding a '{...}' placeholder is a gap
        /// (null) that matches any value.
        /// </summary>
        private static string? ToSegment(string segment)
        {
            return segment.Contains('{') ? null : segment;
        }
    }

    /// <summary>
    /// Only lower-case letters and hyphens, so ids and mixed-case values never become part of a
    /// name.
    /// </summary>
    [GeneratedRegex("^[a-z][a-z-]*$")]
    private static partial Regex Word();
}
