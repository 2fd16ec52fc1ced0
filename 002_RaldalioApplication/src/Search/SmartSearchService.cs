using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Search;

/// <summary>
/// The OMNIBOX's parser. The v2 tokenizer does the parsing. When it found no date but left
/// date-like words behind as free text, the PREDICATE extractor gets a second look at that text.
/// Filler words are then SUBTRACTED from any query of more than one word.
/// </summary>
public sealed class SmartSearchService : ISmartSearchParser
{
    private readonly IEntityLookup _entityLookup;
    private readonly ISmartSearchPredicateExtractor _predicateExtractor;

    public SmartSearchService(IEntityLookup entityLookup, ISmartSearchPredicateExtractor predicateExtractor)
    {
        _entityLookup = entityLookup;
        _predicateExtractor = predicateExtractor;
    }

    public async Task<SmartSearchParseResult> ParseAsync(string query, int? currentUserId = null)
    {
        // The v2 tokenizer is the parser: one pass over the query.
        var result = await new SmartSearchParserV2(_entityLookup, currentUserId).ParseAsync(query);

        // Dates the tokenizer did not take may still sit in the TEXT it left behind. The
        // extractor only runs when that text looks like a predicate, and whatever it does not
        // recognise comes back as the name text, so a name is not eaten by misreading it.
        if (!result.Dates.HasAny && LooksPredicateShaped(result.TextTerms))
        {
            // The terms are rejoined with single spaces, so the extractor sees the leftover words,
            // not the raw query's punctuation or spacing.
            var extracted = await _predicateExtractor.ExtractAsync(string.Join(" ", result.TextTerms));
            if (extracted is not null && extracted.Dates.HasAny)
            {
                // Dates are replaced only when the extractor found some; a null result or one
                // without dates leaves the tokenizer's terms untouched.
                result.Dates = extracted.Dates;
                // The old terms are cleared even if the extractor returned no name text, so a
                // query made only of a date ends with no text terms.
                result.TextTerms.Clear();
                if (!string.IsNullOrWhiteSpace(extracted.NameText))
                    result.TextTerms.AddRange(extracted.NameText.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                result.Consumed.Add(new ConsumedRule { RuleName = "Dates", ConsumedText = extracted.ConsumedText, ResultValue = "Dates" });
            }
        }

        // A single word is kept whatever it is; in a longer query the filler words go.
        if (SmartSearchParserV2.Tokenize(SmartSearchParserV2.Normalize(query ?? "")).Count > 1)
            result.TextTerms.RemoveAll(SmartSearchParserV2.IsFiller);

        // TextTerms may be empty here, after a date-only query or one made only of filler words.
        return result;
    }

    public Task RefreshCacheAsync() => _entityLookup.RefreshAsync();

    // A query is predicate-shaped when its leftover text carries a word a predicate has to go
    // through: a period or comparison word ("after last week", "before 1960"), a four-digit year
    // starting 19 or 20, or a decade ("60s", "1960s"). DELIBERATELY narrow: a bare word reaching
    // the predicate extractor costs a second parse per query. Word numbers ("three months") are
    // the one shape this misses; they fall through to the full-text path.
    private static readonly HashSet<string> PredicateWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "before", "after", "since", "between", "over", "under", "prior", "until", "older", "younger",
        "ago", "within", "last", "started", "starting", "joined", "hired", "referred", "born",
        "january", "february", "march", "april", "may", "june", "july", "august", "september",
        "october", "november", "december", "today", "yesterday", "week", "weeks", "fortnight",
        "month", "months", "year", "years", "recent", "recently", "start", "starts", "starters",
        "joiners", "age", "aged", "referral", "referrals"
    };

    private static bool LooksPredicateShaped(IReadOnlyList<string> textTerms)
    {
        foreach (var word in textTerms)
        {
            if (PredicateWords.Contains(word)) return true;
            // "1985" and "2024" pass; "1800" and "abcd" do not.
            if (word.Length == 4 && (word.StartsWith("19") || word.StartsWith("20")) && int.TryParse(word, out _)) return true;
            // A 3-character "60s" or a 5-character "1960s" passes; "s" alone or "ss" fails the
            // integer parse.
            if ((word.Length == 3 || word.Length == 5) && word[^1] == 's' && int.TryParse(word[..^1], out _)) return true; // "60s", "1960s"
        }
        return false;
    }
}
