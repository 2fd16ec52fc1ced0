using Raldalio.Application.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Application.Search;

// ==================== SMART SEARCH PARSER V2 ====================

public sealed partial class SmartSearchParserV2
{
    private readonly IEntityLookup _entityLookup;
    private readonly int? _currentUserId;

    // Minimum length for whole-word N-gram matching (prevents "is", "are", "my" matching)
    private const int MinEntityMatchLength = 3;

    // Minimum score for a demographic match to be accepted — only full/exact matches (180+)
    private const int MinDemographicMatchScore = 180;

    public SmartSearchParserV2(IEntityLookup entityLookup, int? currentUserId = null)
    {
        _entityLookup = entityLookup;
        _currentUserId = currentUserId;
    }

    public async Task<SmartSearchParseResult> ParseAsync(string query)
    {
        var result = new SmartSearchParseResult();
        // Null, empty or whitespace-only input returns an empty result with no filters and an
        // empty description. The lookups are never called.
        if (string.IsNullOrWhiteSpace(query)) return result;

        // 1. Normalize
        var normalized = Normalize(query);

        // 2. Tokenize
        var tokens = Tokenize(normalized);
        // Input made only of stripped punctuation normalises to empty and returns early, before
        // any lookup call.
        if (tokens.Count == 0) return result;

        // 3. Apply Rule Engine (intent-based rules run before entity matching)
        ApplyPoliceCheck(tokens, result);
        ApplyNegation(tokens, result);
        // Personal-scope phrases come before single keywords. Otherwise "staff" in "my staff"
        // would be consumed first as UserType=Staff, and "my staff" would never match.
        ApplyPhraseIntents(tokens, result);
        ApplyKeywordIntents(tokens, result);
        // Entity lookups run after every keyword rule, so a word like "active" or "staff" is never
        // offered to role/team/region matching.
        await ResolveEntitiesAsync(tokens, result);
        // Demographics run after entities, so a phrase that matches both a role and an ethnicity
        // is always taken as the role.
        await ResolveDemographicsAsync(tokens, result);
        // TextTerms holds every token that no earlier step consumed, in query order, including
        // unmatched cue words and filler.
        BuildTextTerms(tokens, result);

        // 4. Build accessible description
        result.AccessibleDescription = BuildAccessibleDescription(result);

        return result;
    }

    // ==================== NORMALIZATION ====================

    public static string Normalize(string query)
    {
        // Lower-casing first lets the later ordinal comparisons and dictionary lookups rely on
        // lower-case input, whatever comparers they use.
        var result = query.ToLowerInvariant();
        // Keep alphanumeric, whitespace, apostrophes, @, ., - so email / phone tokens survive tokenization intact.
        // This lets multi-word email matching and user-code matching work.
        // All other punctuation (commas, semicolons, parens, etc.) becomes a token separator.
        result = PunctuationRegex().Replace(result, " ");
        result = WhitespaceRegex().Replace(result, " ").Trim();

        return result;
    }

    // ==================== TOKENIZATION ====================

    public static List<Token> Tokenize(string normalizedQuery)
    {
        var tokens = new List<Token>();
        // Index is the position in the split array. Because the normalised string has single
        // spaces and no empty parts, it matches the list position, and TokenIndices depend on
        // that.
        var parts = normalizedQuery.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < parts.Length; i++)
        {
            var value = parts[i].Trim();
            if (string.IsNullOrEmpty(value)) continue;

            tokens.Add(new Token { Value = value, Index = i });
        }

        return tokens;
    }

    /// <summary>
    /// \w here is the Unicode word class, so letters with diacritics and the underscore survive.
    /// Apostrophes are not in the kept set, which is why contractions split into stem + "t".
    /// </summary>
    [GeneratedRegex(@"[^\w\s@.\-]")]
    private static partial Regex PunctuationRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    // ==================== POLICE CHECK OPERATOR ====================

    // Ordered most-specific-first. Longest phrases must be tried before any shorter subset,
    // otherwise "expiring soon" would consume "soon" and leave the verb orphaned.
    // Prefix = phrase comes before the noun ("expiring soon police checks");
    // suffix = phrase comes after the noun ("police checks expiring soon").
    private static readonly (string verb, PoliceCheckStanding standing, bool allowSuffix)[] PoliceCheckWords =
    [
        ("expiring soon",  PoliceCheckStanding.Expiring,        true),
        ("out of date",    PoliceCheckStanding.Expired,         true),
        ("up to date",     PoliceCheckStanding.Current,         true),
        ("in date",        PoliceCheckStanding.Current,         true),
        ("without a",      PoliceCheckStanding.Missing,         false),
        ("with no",        PoliceCheckStanding.Missing,         false),
        ("without",        PoliceCheckStanding.Missing,         false),
        ("no",             PoliceCheckStanding.Missing,         false),
        ("missing",        PoliceCheckStanding.Missing,         true),
        ("expiring",       PoliceCheckStanding.Expiring,        true),
        ("due",            PoliceCheckStanding.Expiring,        true),
        ("expired",        PoliceCheckStanding.Expired,         true),
        ("lapsed",         PoliceCheckStanding.Expired,         true),
        ("current",        PoliceCheckStanding.Current,         true),
        ("valid",          PoliceCheckStanding.Current,         true),
    ];

    private static readonly string[] PoliceCheckNouns = ["police checks", "police check"];

    private static void ApplyPoliceCheck(List<Token> tokens, SmartSearchParseResult result)
    {
        // Specific phrases come first, so "without a police check" is taken by "without a" before
        // "without" can claim it. A return ends the method after the first consumed span, so at
        // most one police-check standing is set per query.
        foreach (var (verb, standing, allowSuffix) in PoliceCheckWords)
        {
            foreach (var noun in PoliceCheckNouns)
            {
                // The suffix form is left out for negation words, since "police check no" or
                // "police checks without" reads as something else.
                var phrases = allowSuffix
                    ? new[] { $"{verb} {noun}", $"{noun} {verb}" }
                    : new[] { $"{verb} {noun}" };

                var consumedBefore = result.Consumed.Count;
                TryConsumePhrase(tokens, phrases, () =>
                {
                    result.PoliceCheck = standing;
                    return ("Phrase:PoliceCheck", $"PoliceCheck={standing}");
                }, result);

                // First (phrase, noun) combination that actually consumed a span wins.
                if (result.Consumed.Count > consumedBefore) return;
            }
        }
    }

    // ==================== NEGATION ====================

    private static readonly HashSet<string> NegationWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "not", "no", "non", "without", "except", "excluding", "never"
    };

    // "isn't", "aren't" etc. tokenise into a stem plus a literal "t" because the normaliser strips the apostrophe.
    private static readonly HashSet<string> NegativeContractionStems = new(StringComparer.OrdinalIgnoreCase)
    {
        "isn", "aren", "wasn", "weren", "don", "doesn", "didn", "hasn", "haven"
    };

    private static readonly HashSet<string> ClauseBreaks = new(StringComparer.OrdinalIgnoreCase)
    {
        "and", "or", "but"
    };

    // A negation word (or negative-contraction stem) followed by one or more unconsumed tokens is handled as
    // a single Negated span: every token in it is consumed but nothing is applied. This has to run before
    // phrase intents and keyword intents, otherwise a negated keyword would still be consumed as an instruction.
    // The span runs up to the first `and` / `or` / `but`, since a negation rarely crosses those.
    private static void ApplyNegation(List<Token> tokens, SmartSearchParseResult result)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].Consumed) continue;

            // A contraction stem counts only when the very next token is a literal "t". A bare
            // "don" or "isn" with no "t" is left for the later rules.
            var bodyStart = NegationWords.Contains(tokens[i].Value)
                ? i + 1
                : NegativeContractionStems.Contains(tokens[i].Value) && i + 1 < tokens.Count && tokens[i + 1].Value == "t"
                    ? i + 2
                    : -1;
            if (bodyStart < 0) continue;
            // "non binary" written as two words is a gender, not a negation.
            if (tokens[i].Value == "non" && i + 1 < tokens.Count && tokens[i + 1].Value == "binary") continue;

            var end = bodyStart;
            while (end < tokens.Count && !ClauseBreaks.Contains(tokens[end].Value)) end++;
            // A negation word right before "and"/"or"/"but", or at the end of the query, is left
            // unconsumed. It then falls through to the later rules or to TextTerms.
            if (end == bodyStart) continue; // nothing to negate

            var span = Enumerable.Range(i, end - i).ToList();
            foreach (var idx in span) tokens[idx].Consumed = true;

            var consumedText = string.Join(" ", span.Select(idx => tokens[idx].Value));
            result.Consumed.Add(new ConsumedRule
            {
                RuleName = "Negated",
                ConsumedText = consumedText,
                ResultValue = "(not applied)",
                TokenIndices = span
            });
            result.Notes.Add($"“{consumedText}” was not applied: the search cannot leave people out yet.");

            // The loop's i++ then lands on the clause-break token, so that word is checked again
            // as a possible negation start.
            i = end - 1; // skip past the span
        }
    }

    // ==================== RULE ENGINE: PHRASE INTENTS ====================

    private void ApplyPhraseIntents(List<Token> tokens, SmartSearchParseResult result)
    {
        // With no current user, "my ..." phrases are left unconsumed. "staff"/"clients" still set
        // UserType later, and "my" is dropped from TextTerms as filler.
        if (_currentUserId == null) return;

        // "my staff" / "my employees" / "my workers" / "my reports" → SupervisorId = current user (requires auth)
        var myStaffPatterns = new[] { "my staff", "my employees", "my workers", "my reports", "my direct reports", "reports to me" };
        // Each group consumes at most one phrase, the first pattern in array order that matches. A
        // second "my staff" in the same query is left to the later rules.
        TryConsumePhrase(tokens, myStaffPatterns, () =>
        {
            result.SupervisorId = _currentUserId;
            return ("PhraseIntent:MyStaff", $"SupervisorId={_currentUserId}");
        }, result);

        // "my team" → filter by users on the current user's team membership(s) (requires auth)
        var myTeamPatterns = new[] { "my team" };
        TryConsumePhrase(tokens, myTeamPatterns, () =>
        {
            result.FilterByCurrentUserTeam = true;
            return ("PhraseIntent:MyTeam", "FilterByCurrentUserTeam=true");
        }, result);

        // "my clients" / "my client" / "my people" → AssignedToId = current user (requires auth)
        var myClientPatterns = new[] { "my clients", "my client", "my people", "my supported" };
        TryConsumePhrase(tokens, myClientPatterns, () =>
        {
            result.AssignedToId = _currentUserId;
            return ("PhraseIntent:MyClients", $"AssignedToId={_currentUserId}");
        }, result);
    }

    // ==================== RULE ENGINE HELPERS ====================

    /// <summary>
    /// Tries to consume an exact multi-word phrase from the token list.
    /// All tokens must be unconsumed and match consecutively.
    /// </summary>
    private static void TryConsumePhrase(
        List<Token> tokens,
        string[] patterns,
        Func<(string RuleName, string ResultValue)> onMatch,
        SmartSearchParseResult result)
    {
        foreach (var pattern in patterns)
        {
            var patternTokens = pattern.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Patterns are tried in array order, and positions are scanned left to right within
            // each pattern. So an earlier pattern wins even when a later one appears sooner in the
            // query.
            for (int i = 0; i <= tokens.Count - patternTokens.Length; i++)
            {
                // Check all pattern tokens are unconsumed
                bool allUnconsumed = true;
                for (int j = 0; j < patternTokens.Length; j++)
                {
                    if (tokens[i + j].Consumed) { allUnconsumed = false; break; }
                }
                if (!allUnconsumed) continue;

                // Check all pattern tokens match
                bool match = true;
                for (int j = 0; j < patternTokens.Length; j++)
                {
                    if (!tokens[i + j].Value.Equals(patternTokens[j], StringComparison.OrdinalIgnoreCase))
                    { match = false; break; }
                }
                if (!match) continue;

                // Consume all pattern tokens
                var indices = new List<int>();
                for (int j = 0; j < patternTokens.Length; j++)
                {
                    tokens[i + j].Consumed = true;
                    indices.Add(i + j);
                }

                var (ruleName, resultValue) = onMatch();
                result.Consumed.Add(new ConsumedRule
                {
                    RuleName = ruleName,
                    ConsumedText = pattern,
                    ResultValue = resultValue,
                    TokenIndices = indices
                });
                // onMatch runs only after the tokens are marked consumed, so its side effects on
                // result apply just once per call.
                return; // First match wins
            }
        }
    }

    /// <summary>
    /// Only sets FillerWords. Filler tokens that nothing consumes still fall through to TextTerms
    /// here, and only the entity matcher skips them.
    /// </summary>
    public static bool IsFiller(string token) => FillerWords.Contains(token);

    // ==================== RULE ENGINE: INDIVIDUAL KEYWORD INTENTS ====================

    // Keyword maps
    private static readonly Dictionary<string, UserStatus> StatusKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["active"] = UserStatus.Active,
        ["leave"] = UserStatus.OnLeave, ["onleave"] = UserStatus.OnLeave,
        ["hold"] = UserStatus.OnHold, ["onhold"] = UserStatus.OnHold,
        ["suspended"] = UserStatus.Suspended,
        ["training"] = UserStatus.Training,
        ["terminated"] = UserStatus.Terminated, ["ended"] = UserStatus.Terminated,
        ["left"] = UserStatus.Terminated, ["ex"] = UserStatus.Terminated,
        ["former"] = UserStatus.Terminated, ["inactive"] = UserStatus.Terminated,
    };

    private static readonly Dictionary<string, UserType> UserTypeKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["staff"] = UserType.Staff, ["employee"] = UserType.Staff, ["employees"] = UserType.Staff,
        ["worker"] = UserType.Staff, ["workers"] = UserType.Staff,
        ["client"] = UserType.ServiceClient, ["clients"] = UserType.ServiceClient,
        ["serviceclient"] = UserType.ServiceClient,
        ["supported"] = UserType.ServiceClient,
        ["contractor"] = UserType.Contractor, ["contractors"] = UserType.Contractor,
        ["external"] = UserType.Contractor
    };

    private static readonly HashSet<string> EveryoneWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "people", "person", "persons", "everyone", "everybody",
        "anyone", "anybody", "all"
    };

    private static readonly HashSet<string> FillerWords = new(StringComparer.OrdinalIgnoreCase)
    {
        // Question words / copulas / articles / pronouns — carry no search signal, so they must not
        // fall into TextTerms and get ANDed against contact fields ("who has a phone" found nothing).
        "who", "whom", "whose", "which", "what", "whats", "where", "when", "how", "many", "much",
        "is", "are", "was", "were", "be", "been", "being", "has", "have", "had", "do", "does", "did",
        "the", "a", "an", "of", "in", "at", "to", "for", "from", "by", "on", "and", "or", "with",
        "that", "those", "these", "there", "their", "them", "they", "it", "its", "s",
        "i", "me", "my", "we", "us", "our", "you", "your",
        // Request verbs
        "show", "list", "find", "get", "give", "see", "any", "some", "please", "can", "could", "would"
    };

    // Single words that are never an entity match on their own within a longer query.
    private static readonly HashSet<string> NeverAnEntityAlone = new(FillerWords, StringComparer.OrdinalIgnoreCase)
    {
        "team", "teams", "new", "far", "last", "this", "next", "past", "since", "over", "under"
    };

    private static readonly Dictionary<string, Gender> GenderKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["male"] = Gender.Male, ["man"] = Gender.Male, ["men"] = Gender.Male,
        ["female"] = Gender.Female, ["woman"] = Gender.Female, ["women"] = Gender.Female,
        ["nonbinary"] = Gender.NonBinary, ["non-binary"] = Gender.NonBinary, ["nb"] = Gender.NonBinary
    };

    private static readonly Dictionary<string, EmploymentType> EmploymentTypeKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["fulltime"] = EmploymentType.FullTime, ["full-time"] = EmploymentType.FullTime,
        ["parttime"] = EmploymentType.PartTime, ["part-time"] = EmploymentType.PartTime,
        ["fixedterm"] = EmploymentType.FixedTerm, ["fixed-term"] = EmploymentType.FixedTerm,
        ["temp"] = EmploymentType.FixedTerm, ["temporary"] = EmploymentType.FixedTerm
    };

    // Phrase keywords (multi-word)
    private static readonly Dictionary<string, UserStatus> StatusPhraseKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["on leave"] = UserStatus.OnLeave,
        ["on hold"] = UserStatus.OnHold
    };

    private static readonly Dictionary<string, EmploymentType> EmploymentPhraseKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["full time"] = EmploymentType.FullTime,
        ["part time"] = EmploymentType.PartTime
    };

    private static void ApplyKeywordIntents(List<Token> tokens, SmartSearchParseResult result)
    {
        // First pass: phrase keywords (two-word combos)
        ApplyPhraseKeywords(tokens, result);

        // Second pass: single-word keywords
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].Consumed) continue;
            var value = tokens[i].Value;

            // Status
            if (StatusKeywords.TryGetValue(value, out var status))
            {
                result.Status = status;
                tokens[i].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:Status", ConsumedText = value, ResultValue = $"Status={status}", TokenIndices = [i] });
                continue;
            }

            // UserType
            if (UserTypeKeywords.TryGetValue(value, out var userType))
            {
                result.UserType = userType;
                tokens[i].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:UserType", ConsumedText = value, ResultValue = $"UserType={userType}", TokenIndices = [i] });
                continue;
            }

            // Everyone keywords — consume silently (no filter) so they don't end up in TextTerms
            // (which would AND-filter them against name/email and suppress the type-based results).
            // Lets "all people" / "everyone" / "any person" mean "list people", not "find a record matching the word".
            if (EveryoneWords.Contains(value))
            {
                tokens[i].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:Everyone", ConsumedText = value, ResultValue = "(no filter)", TokenIndices = [i] });
                continue;
            }

            // Gender
            if (GenderKeywords.TryGetValue(value, out var gender))
            {
                result.Gender = gender;
                tokens[i].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:Gender", ConsumedText = value, ResultValue = $"Gender={gender}", TokenIndices = [i] });
                continue;
            }

            // Employment Type
            if (EmploymentTypeKeywords.TryGetValue(value, out var empType))
            {
                result.EmploymentType = empType;
                tokens[i].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:EmploymentType", ConsumedText = value, ResultValue = $"EmploymentType={empType}", TokenIndices = [i] });
                continue;
            }
        }
    }

    private static void ApplyPhraseKeywords(List<Token> tokens, SmartSearchParseResult result)
    {
        // The scan goes left to right. After a match, the loop skips the second token because it
        // is already consumed, so no two bigrams overlap.
        for (int i = 0; i < tokens.Count - 1; i++)
        {
            if (tokens[i].Consumed || tokens[i + 1].Consumed) continue;

            var bigram = $"{tokens[i].Value} {tokens[i + 1].Value}";

            // Gender phrase written as two words
            if (bigram == "non binary")
            {
                result.Gender = Gender.NonBinary;
                tokens[i].Consumed = true;
                tokens[i + 1].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:GenderPhrase", ConsumedText = bigram, ResultValue = $"Gender={Gender.NonBinary}", TokenIndices = [i, i + 1] });
                continue;
            }

            // Status phrases
            if (StatusPhraseKeywords.TryGetValue(bigram, out var status))
            {
                result.Status = status;
                tokens[i].Consumed = true;
                tokens[i + 1].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:StatusPhrase", ConsumedText = bigram, ResultValue = $"Status={status}", TokenIndices = [i, i + 1] });
                continue;
            }

            // Employment Type phrases
            if (EmploymentPhraseKeywords.TryGetValue(bigram, out var empType))
            {
                result.EmploymentType = empType;
                tokens[i].Consumed = true;
                tokens[i + 1].Consumed = true;
                result.Consumed.Add(new ConsumedRule { RuleName = "Keyword:EmploymentPhrase", ConsumedText = bigram, ResultValue = $"EmploymentType={empType}", TokenIndices = [i, i + 1] });
                continue;
            }
        }
    }

    // ==================== ENTITY RESOLUTION ====================

    private async Task ResolveEntitiesAsync(List<Token> tokens, SmartSearchParseResult result)
    {
        var roles = await _entityLookup.GetRolesAsync();
        var teams = await _entityLookup.GetTeamsAsync();
        var regions = await _entityLookup.GetRegionsAsync();
        var districts = await _entityLookup.GetDistrictsAsync();

        // Only search teams when team keywords are present (e.g., "team" in query)
        // This prevents "childcare" from matching "Childcare" team when it's not specified as a team
        var hasTeamKeyword = tokens.Any(t =>
            t.Value.Equals("team", StringComparison.OrdinalIgnoreCase) ||
            t.Value.Contains("team", StringComparison.OrdinalIgnoreCase));

        if (!hasTeamKeyword)
        {
            result.Warnings.Add("Team matching skipped - 'team' not in query");
        }

        var teamCandidates = hasTeamKeyword ? teams : Array.Empty<EntityItem>();

        // N-gram matching: try 3-word, 2-word, 1-word phrases in roles, teams, regions, districts
        for (int ngramSize = 3; ngramSize >= 1; ngramSize--)
        {
            TryMatchNGrams(tokens, ngramSize, roles, teamCandidates, regions, districts, result);
        }

        // Consume the "team" cue word only if a team was actually matched
        // Prevents "team" being eaten when TeamName is null (e.g., typos like "teem")
        if (result.TeamId != null)
        {
            ConsumeCueWords(tokens, TeamCueWords, categoryMatched: true);
        }
    }

    private static void TryMatchNGrams(
        List<Token> tokens, int ngramSize,
        IReadOnlyList<EntityItem> roles, IReadOnlyList<EntityItem> teams,
        IReadOnlyList<EntityItem> regions, IReadOnlyList<EntityItem> districts,
        SmartSearchParseResult result)
    {
        for (int i = 0; i <= tokens.Count - ngramSize; i++)
        {
            // Check all tokens in this window are unconsumed
            bool allUnconsumed = true;
            for (int j = 0; j < ngramSize; j++)
            {
                if (tokens[i + j].Consumed) { allUnconsumed = false; break; }
            }
            if (!allUnconsumed) continue;

            // Build phrase from consecutive tokens
            var phraseTokens = tokens.Skip(i).Take(ngramSize).Select(t => t.Value).ToList();
            var phrase = string.Join(" ", phraseTokens);
            
            // Minimum length check for single tokens (prevents "is", "are", "my" matching)
            if (phrase.Length < MinEntityMatchLength)
            {
                result.Warnings.Add($"Token '{phrase}' too short for entity matching (min {MinEntityMatchLength} chars)");
                continue;
            }

            // A lone filler or generic word inside a longer query is never resolved as an entity.
            if (ngramSize == 1 && tokens.Count > 1 && NeverAnEntityAlone.Contains(phrase)) continue;

            // Try to resolve against each dictionary (most specific first)
            (EntityItem entity, string entityType, int score)? match =
                FindBestMatch(phrase, roles, "Role")
                ?? FindBestMatch(phrase, teams, "Team")
                ?? FindBestMatch(phrase, regions, "Region", wholeWords: true)
                ?? FindBestMatch(phrase, districts, "District", wholeWords: true);

            if (match is not null)
            {
                var indices = new List<int>();
                for (int j = 0; j < ngramSize; j++)
                {
                    tokens[i + j].Consumed = true;
                    indices.Add(i + j);
                }

                switch (match.Value.entityType)
                {
                    case "Role":
                        result.RoleId = match.Value.entity.Id;
                        result.RoleName = match.Value.entity.Name;
                        break;
                    case "Team":
                        result.TeamId = match.Value.entity.Id;
                        result.TeamName = match.Value.entity.Name;
                        break;
                    case "Region":
                        result.RegionId = match.Value.entity.Id;
                        result.RegionName = match.Value.entity.Name;
                        break;
                    case "District":
                        result.DistrictId = match.Value.entity.Id;
                        result.DistrictName = match.Value.entity.Name;
                        break;
                }

                result.Consumed.Add(new ConsumedRule
                {
                    RuleName = $"Entity:{match.Value.entityType}",
                    ConsumedText = phrase,
                    ResultValue = $"{match.Value.entityType}Id={match.Value.entity.Id} ({match.Value.entity.Name})",
                    TokenIndices = indices
                });
            }
        }
    }

    /// <summary>
    /// Finds the best matching entity using scored matching:
    /// Exact match (200) > Singular/plural match (190) > Normalized match (180) > Prefix match (100) > Normalized prefix match (90).
    /// Aliases are scored like the name; an exact code match scores 200 when nothing else matched.
    /// Among ties, prefers the shorter entity name (more specific).
    /// With wholeWords, prefix matches must cover whole words.
    /// </summary>
    private static (EntityItem entity, string entityType, int score)? FindBestMatch(
        string phrase, IReadOnlyList<EntityItem> entities, string entityType, bool wholeWords = false)
    {
        (EntityItem entity, int score, int nameLength)? best = null;
        var phraseLower = phrase.ToLowerInvariant();
        var phraseNormalized = NormalizeForMatching(phraseLower);

        int? ScoreTerm(string term)
        {
            var termLower = term.ToLowerInvariant();
            var termNormalized = NormalizeForMatching(termLower);

            if (termLower.Equals(phraseLower)) return 200;

            // Singular/plural equivalence, one step only: "staffs" -> "staff", "adult" -> "adults". Never
            // "s"+"s", because that would also accept a longer word for a shorter query ("testings" -> "testing").
            if (phraseLower.Length > 3 && phraseLower[^1] == 's' &&
                termLower.Equals(phraseLower[..^1])) return 190;

            // Scoring a normalised match at MinDemographicMatchScore ties this tier to the
            // demographic acceptance cut-off. Raising that constant above 180 would make
            // FindExactMatch reject "non binary" against "Non-Binary".
            if (termNormalized.Equals(phraseNormalized)) return MinDemographicMatchScore;

            if (wholeWords)
            {
                // With wholeWords there is no fallback to a character prefix. "new zea" therefore
                // never matches "New Zealand" as a region or district.
                if (!StartsWithWholeWords(termLower, phraseLower)) return null;
                return 100;
            }

            if (termLower.StartsWith(phraseLower)) return 100;
            // A normalised prefix must cover at least half the term. "child" (5) matches
            // "childcare" (9), since 10 ≥ 9, but "chi" (3) does not, since 6 < 9.
            if (termNormalized.StartsWith(phraseNormalized) && phraseNormalized.Length * 2 >= termNormalized.Length) return 90;
            return null;
        }

        foreach (var entity in entities)
        {
            int? score = ScoreTerm(entity.Name);

            // Role names are written several ways in this system: "Team Member", "TeamMember", "team-member",
            // "Admin (Administrator)". Match aliases as well as the name, so natural wording resolves.
            if (entity.Aliases is not null)
            {
                foreach (var alias in entity.Aliases)
                {
                    var aliasScore = ScoreTerm(alias);
                    if (aliasScore.HasValue && (!score.HasValue || aliasScore > score)) score = aliasScore;
                }
            }

            // A code is tried only when neither the name nor any alias scored. So a prefix hit on
            // the name (100) keeps priority over an exact code match on the same entity.
            if (!score.HasValue && entity.Code is not null &&
                entity.Code.Equals(phrase, StringComparison.OrdinalIgnoreCase))
            {
                score = 200;
            }

            if (!score.HasValue) continue;

            // Prefer shorter name on equal score (e.g., "Childcare" over "Childcare - London")
            if (best is null || score.Value > best.Value.score ||
                (score.Value == best.Value.score && entity.Name.Length < best.Value.nameLength))
            {
                best = (entity, score.Value, entity.Name.Length);
            }
        }

        return best is null ? null : (best.Value.entity, entityType, best.Value.score);
    }

    // Whole-word prefix match: "new zealand" matches "New Zealand" but not "New Zealander"
    private static bool StartsWithWholeWords(string termLower, string phraseLower)
    {
        static string[] WordsOf(string s) => s.Replace("'", "").Replace("’", "").Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);

        var termWords = WordsOf(termLower);
        var phraseWords = WordsOf(phraseLower);

        return phraseWords.Length > 0
               && phraseWords.Length <= termWords.Length
               && phraseWords.SequenceEqual(termWords.Take(phraseWords.Length));
    }

    // ==================== AUTOCOMPLETE NORMALIZATION ====================

    /// <summary>
    /// Normalizes a string for lookup by removing spaces, apostrophes, and hyphens.
    /// Handles spelling variations in entity names (e.g., "non-binary" vs "non binary").
    /// </summary>
    private static string NormalizeForMatching(string input)
    {
        return input
            .Replace(" ", "")
            .Replace("'", "")
            .Replace("’", "")
            .Replace("-", "");
    }

    // ==================== DEMOGRAPHIC MATCHING ====================

    private async Task ResolveDemographicsAsync(List<Token> tokens, SmartSearchParseResult result)
    {
        // Check if there are cue words present
        bool hasDisabilityCue = tokens.Any(t => !t.Consumed && DisabilityCueWords.Contains(t.Value));
        bool hasLanguageCue = tokens.Any(t => !t.Consumed && LanguageCueWords.Contains(t.Value));
        
        // Fetch ethnicities always (less noisy)
        var ethnicities = await _entityLookup.GetEthnicitiesAsync();
        
        // Only fetch disabilities/languages when their cue words are present
        var disabilities = hasDisabilityCue 
            ? await _entityLookup.GetDisabilitiesAsync() 
            : Array.Empty<EntityItem>();
        var languages = hasLanguageCue 
            ? await _entityLookup.GetLanguagesAsync() 
            : Array.Empty<EntityItem>();

        // Log skip reasons for debugging
        if (!hasDisabilityCue)
            result.Warnings.Add("Disability matching skipped - no diagnosis cue in query");
        if (!hasLanguageCue)
            result.Warnings.Add("Language matching skipped - no language cue in query");

        // Only match demographics when specifically mentioned
        for (int ngramSize = 3; ngramSize >= 1; ngramSize--)
        {
            TryMatchDemographicNGrams(tokens, ngramSize, ethnicities, disabilities, languages, result);
        }

        // Consume cue words ONLY if their corresponding category was actually matched
        // This prevents "language" being silently removed when no language is matched (e.g., typos like "langhuage")
        ConsumeCueWords(tokens, EthnicityCueWords, categoryMatched: result.EthnicityId != null);
        ConsumeCueWords(tokens, DisabilityCueWords, categoryMatched: result.DisabilityId != null);
        ConsumeCueWords(tokens, LanguageCueWords, categoryMatched: result.LanguageId != null);
    }

    private static void TryMatchDemographicNGrams(
        List<Token> tokens, int ngramSize,
        IReadOnlyList<EntityItem> ethnicities, IReadOnlyList<EntityItem> disabilities,
        IReadOnlyList<EntityItem> languages, SmartSearchParseResult result)
    {
        for (int i = 0; i <= tokens.Count - ngramSize; i++)
        {
            // Check all tokens in this window are unconsumed
            bool allUnconsumed = true;
            for (int j = 0; j < ngramSize; j++)
            {
                if (tokens[i + j].Consumed) { allUnconsumed = false; break; }
            }
            if (!allUnconsumed) continue;

            // Build phrase from consecutive tokens
            var phrase = string.Join(" ", tokens.Skip(i).Take(ngramSize).Select(t => t.Value));

            // Minimum length: need at least 3 chars to avoid "is", "are", etc. matching
            if (phrase.Length < 3) continue;

            // Never match Demographics when the phrase is just a generic cue word (e.g. "iwi" alone)
            // This prevents "iwi men" leaking into Ethnicity filter before "men" is processed as Gender
            if (ngramSize == 1 && IsCueWord(phrase)) continue;

            // Try to resolve against Demographic dictionaries
            // Each gets its own match — a user can filter by ethnicity AND disability AND language simultaneously
            // IMPORTANT: Only accept high-quality matches (score 180+) to avoid false positives
            var ethnicityMatch = FindExactMatch(phrase, disabilities, "Disability")
                ?? FindExactMatch(phrase, languages, "Language")
                ?? FindExactMatch(phrase, ethnicities, "Ethnicity");

            if (ethnicityMatch is not null)
            {
                var indices = new List<int>();
                for (int j = 0; j < ngramSize; j++)
                {
                    tokens[i + j].Consumed = true;
                    indices.Add(i + j);
                }

                switch (ethnicityMatch.Value.entityType)
                {
                    case "Disability":
                        result.DisabilityId = ethnicityMatch.Value.entity.Id;
                        result.DisabilityName = ethnicityMatch.Value.entity.Name;
                        break;
                    case "Language":
                        result.LanguageId = ethnicityMatch.Value.entity.Id;
                        result.LanguageName = ethnicityMatch.Value.entity.Name;
                        break;
                    case "Ethnicity":
                        result.EthnicityId = ethnicityMatch.Value.entity.Id;
                        result.EthnicityName = ethnicityMatch.Value.entity.Name;
                        break;
                }

                result.Consumed.Add(new ConsumedRule
                {
                    RuleName = $"Demographic:{ethnicityMatch.Value.entityType}",
                    ConsumedText = phrase,
                    ResultValue = $"{ethnicityMatch.Value.entityType}Id={ethnicityMatch.Value.entity.Id} ({ethnicityMatch.Value.entity.Name})",
                    TokenIndices = indices
                });
            }
        }
    }

    // Returns true if the token is a generic cue word (e.g. "iwi", "ethnic", "language", "disability", "with")
    // These are consumed once their category has been matched
    private static bool IsCueWord(string token) =>
        DisabilityCueWords.Contains(token) || LanguageCueWords.Contains(token) || EthnicityCueWords.Contains(token);

    /// <summary>
    /// Finds an exact or near-exact match (score ≥180) for demographic entities.
    /// Supports simple plural handling: "Academics" → "Academic".
    /// Returns null if no high-quality match found (prevents false positives like "Parent" matching disabilities).
    /// </summary>
    private static (EntityItem entity, string entityType, int score)? FindExactMatch(
        string phrase, IReadOnlyList<EntityItem> entities, string entityType)
    {
        if (entities.Count == 0) return null;
        
        var match = FindBestMatch(phrase, entities, entityType);
        
        // Accept: exact (200), singular/plural (190) or normalized stripped match (180)
        if (match is null || match.Value.score < MinDemographicMatchScore) return null;
        
        return match;
    }

    // Consume every unconsumed occurrence of any word in the set
    private static void ConsumeCueWords(List<Token> tokens, HashSet<string> cueWords, bool categoryMatched)
    {
        // Only consume cue words if the category was actually matched
        // Prevents "language" being eaten when no language is matched (e.g., typos like "langhuage")
        if (!categoryMatched) return;

        foreach (var token in tokens)
        {
            if (!token.Consumed && cueWords.Contains(token.Value))
            {
                token.Consumed = true;
            }
        }
    }

    // ==================== REMAINING TEXT TERMS ====================

    private static void BuildTextTerms(List<Token> tokens, SmartSearchParseResult result)
    {
        foreach (var token in tokens)
        {
            if (!token.Consumed)
            {
                result.TextTerms.Add(token.Value);
            }
        }
    }

    // ==================== ACCESSIBLE DESCRIPTION ====================

    private static string BuildAccessibleDescription(SmartSearchParseResult result)
    {
        var parts = new List<string>();

        if (result.TextTerms.Count > 0)
            parts.Add($"searching for \"{string.Join(" ", result.TextTerms)}\"");

        if (result.Status is not null)
            parts.Add($"status {FormatStatus(result.Status.Value)}");

        if (result.UserType is not null)
        {
            parts.Add(FormatUserType(result.UserType.Value));
        }

        if (result.Gender is not null)
            parts.Add($"gender {result.Gender}");

        if (result.EmploymentType is not null)
            parts.Add($"{FormatEmploymentType(result.EmploymentType.Value)}");

        if (result.SupervisorId is not null)
            parts.Add("your direct reports");

        if (result.FilterByCurrentUserTeam)
            parts.Add("your team");

        if (result.AssignedToId is not null)
            parts.Add("your assigned clients");

        if (result.RoleName is not null)
            parts.Add($"role {result.RoleName}");

        if (result.TeamName is not null)
            parts.Add($"team {result.TeamName}");

        if (result.RegionName is not null)
            parts.Add($"region {result.RegionName}");

        if (result.DistrictName is not null)
            parts.Add($"district {result.DistrictName}");

        if (result.EthnicityName is not null)
            parts.Add($"ethnicity {result.EthnicityName}");

        if (result.DisabilityName is not null)
            parts.Add($"disability {result.DisabilityName}");

        if (result.LanguageName is not null)
            parts.Add($"speaks {result.LanguageName}");

        // The wording comes from PoliceCheckStandingRules.Word and is then lower-cased.
        if (result.PoliceCheck is { } standing)
            parts.Add($"police check {PoliceCheckStandingRules.Word(standing).ToLowerInvariant()}");

        // An empty description, not null, means nothing was applied.
        if (parts.Count == 0) return string.Empty;
        if (parts.Count == 1) return "Filtering: " + parts[0];

        var sb = new StringBuilder("Filtering: ");
        for (int i = 0; i < parts.Count; i++)
        {
            // Parts are joined with commas and a final " and ", with no serial comma. Three parts
            // read "Filtering: a, b and c". A single part gets no " and ".
            if (i == parts.Count - 1) sb.Append(" and ");
            else if (i > 0) sb.Append(", ");
            sb.Append(parts[i]);
        }
        return sb.ToString();
    }

    private static string FormatStatus(UserStatus status) => status switch
    {
        UserStatus.OnLeave => "on leave",
        UserStatus.OnHold => "on hold",
        _ => status.ToString().ToLower()
    };

    private static string FormatUserType(UserType type) => type switch
    {
        UserType.ServiceClient => "clients",
        UserType.Staff => "staff",
        UserType.Contractor => "contractors",
        _ => type.ToString().ToLower()
    };

    private static string FormatEmploymentType(EmploymentType type) => type switch
    {
        EmploymentType.FullTime => "full time",
        EmploymentType.PartTime => "part time",
        _ => type.ToString().ToLower()
    };

    private static readonly HashSet<string> TeamCueWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "team", "teams"
    };

    private static readonly HashSet<string> DisabilityCueWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "disability", "disabilities", "disabled",
        "diagnosis", "diagnosed", "condition", "conditions", "impairment", "impairments",
        // Prepositions that only carry meaning with a demographic filter ("clients with mental illness",
        // "with mental illness") and nothing otherwise — they match a substring of far too much.
        "with", "has"
    };

    private static readonly HashSet<string> LanguageCueWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "language", "languages", "speak", "speaks", "speaking", "speaker", "speakers", "interpreter"
    };

    private static readonly HashSet<string> EthnicityCueWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "ethnicity", "ethnicities", "ethnic", "iwi"
    };
}
