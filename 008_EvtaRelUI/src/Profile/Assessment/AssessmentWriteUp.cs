using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Profile.Assessment.Controls;

namespace EvtaRel.UI.Profile.Assessment
{
    /// <summary>
    /// What a drafting pass asked for — and what came back, laid in the plan.
    ///
    /// <para>Drafted words are laid only where a place is still empty, so
    /// nothing the Worker typed is overwritten. What was laid is recorded in
    /// the extras, so it travels with the plan.</para>
    /// </summary>
    public static class AssessmentWriteUp
    {
        /// <summary>
        /// These keys share the Places dictionary with objective and risk keys made by NewKey. The
        /// prefix before the bar keeps the four domain fields of one domain apart from each other.
        /// </summary>
        public static string RatingKey(int lifeDomainId) => $"rating|{lifeDomainId}";
        public static string WellKey(int lifeDomainId) => $"well|{lifeDomainId}";
        public static string GetKey(int lifeDomainId) => $"get|{lifeDomainId}";
        public static string SupportKey(int lifeDomainId) => $"how|{lifeDomainId}";

        /// <summary>
        /// One of the About me sections. The section key carries its
        /// own prefix, so the key is the section's own.
        /// </summary>
        public static string AboutKey(string sectionKey) => "about|" + sectionKey;

        /// <summary>
        /// The About me section still carries no text and has not been kept
        /// unchanged — so the write-up may fill it.
        /// </summary>
        public static bool AboutMeEmpty(AssessmentSession s, string sectionKey)
            => string.IsNullOrWhiteSpace(s.AboutMeText(sectionKey))
               && !s.Assessment.Extras.AboutMeUnchanged.Contains(sectionKey);

        /// <summary>
        /// Null here means no draft has been laid. Every method below reads null as that.
        /// </summary>
        public static PlanWriteUpDraftStateDto State(AssessmentSession s) => s.Assessment.Extras.WriteUpDraft;

        public static bool Drafted(AssessmentSession s) => State(s) is not null;

        /// <summary>
        /// Who else gives this support, joined with "and" — or null where
        /// nobody else is named.
        /// </summary>
        private static string OthersSupporting(PlanAssessmentDomainDto d)
        {
            var others = new List<string>(3);
            if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.AnotherProvider)) others.Add("another provider");
            if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.Family)) others.Add("family");
            if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.SelfSufficient)) others.Add("they support themselves");
            // Two or three sources join into one phrase, e.g. "family and they support
            // themselves". Null is what stops support details from being written in Land.
            return others.Count > 0 ? string.Join(" and ", others) : null;
        }

        /// <summary>
        /// What the Worker would fill this with — the places still empty, and
        /// the notes coverage rows that carry a source.
        /// </summary>
        public static PlanWriteUpDraftRequest Request(AssessmentSession s)
        {
            var a = s.Assessment;
            return new PlanWriteUpDraftRequest
            {
                Domains = a.Domains.OrderBy(d => d.SortOrder)
                    .Select(d => new PlanWriteUpDomainDto
                    {
                        LifeDomainId = d.LifeDomainId,
                        DomainName = d.Name,
                        NotRated = !d.IsRated,
                        RatingEmpty = string.IsNullOrWhiteSpace(d.WorkingWell),
                        GetThereEmpty = string.IsNullOrWhiteSpace(d.GetThere),
                        SupportEmpty = string.IsNullOrWhiteSpace(d.SupportDetails),
                        OthersSupporting = OthersSupporting(d),
                    }).ToList(),
                AboutMeEmpty = AssessmentAboutMe.All.Where(sec => AboutMeEmpty(s, sec.Key)).Select(sec => sec.Key).ToList(),
                Covered = AsmtNotesCoverageStore.For(s)?.Rows.Where(r => !string.IsNullOrEmpty(r.Source)).ToList()
                          ?? new List<PlanNotesCoverageRowDto>(),
            };
        }

        /// <summary>
        /// Lays the drafted words in the state the plan holds them in — failing
        /// safe: a rating or an answer is taken only where the domain holds
        /// nothing of its own, and nothing is added to a domain that has left
        /// the plan. Returns what was received, for the flash and its undo.
        /// </summary>
        public static PlanWriteUpDraftStateDto Land(AssessmentSession s, PlanWriteUpDraftResult result, string byName)
        {
            var a = s.Assessment;
            // DraftedAt is local time. When and Mark format it for display as it stands, with no
            // conversion.
            var state = new PlanWriteUpDraftStateDto { DraftedAt = DateTime.Now, DraftedByName = byName };
            var voice = PlanWritingVoice.Of(a.Extras, PlanWritingVoice.Part.AboutMe);

            foreach (var sec in AssessmentAboutMe.All)
            {
                if (!result.AboutMe.TryGetValue(sec.Key, out var word)) continue;
                if (string.IsNullOrWhiteSpace(word.Text)) continue;
                // This test runs after the text is known to be non-blank. A section the Worker
                // filled, or chose to keep unchanged, is never overwritten.
                if (!AboutMeEmpty(s, sec.Key)) continue;
                // The section is marked as used before its text is set. This matches the state the
                // form itself records when a section is filled.
                a.Extras.AboutMeUsed[sec.Key] = 0;
                s.SetAboutMeText(sec.Key, word.Text);
                // The About me place takes the plan's writing voice as well as the words. Domain
                // places are built by NewPlace, which leaves Voice unset.
                state.Places[AboutKey(sec.Key)] = new PlanWriteUpPlaceDto { Text = word.Text, Source = word.Source, SourceLabel = word.SourceLabel, Voice = voice };
                state.AboutMe++;
            }

            foreach (var h in result.Domains)
            {
                var d = s.Domain(h.LifeDomainId); // one the form has
                PlanAssessmentObjectiveDto ObjectiveFrom(PlanDomainDraftObjectiveDto from, MyPlanObjectiveType type) => new()
                {
                    Key = AssessmentSession.NewKey("o"),
                    IsNew = true,
                    ObjectiveType = type,
                    LifeDomainId = d.LifeDomainId,
                    Statement = from.Statement,
                    WhereWeAre = from.WhereWeAre,
                    WhatStaffDo = from.WhatStaffDo,
                    Safeguards = from.Safeguards,
                    Category = from.Category,
                    ReviewCadenceMonths = null,
                    SupportLevel = MyPlanSupportLevel.SomeSupport,
                    Routines = from.Routines.Select(r => new PlanAssessmentRoutineDto
                    {
                        IsNew = true,
                        Category = from.Category,
                        TaskName = r.TaskName,
                        Instructions = r.Instructions,
                        Safeguards = r.Safeguards,
                        Priority = r.Priority,
                        PreferredTime = r.PreferredTime,
                        Days = r.Days,
                        CanDefer = r.CanDefer,
                    }).ToList(),
                };

                void AddObjective(PlanDomainDraftObjectiveDto from, MyPlanObjectiveType type)
                {
                    // The plan's holding rules decide per kind whether it takes goals or support
                    // needs at all. A refused kind is dropped silently, so it adds no place, no
                    // acceptance entry and no count.
                    if (!s.Takes(PlanHoldsRules.KindOf(type))) return;
                    var o = ObjectiveFrom(from, type);
                    // Each drafted objective gets a fresh key from NewKey, so the same key links
                    // the objective, its place and its ToAccept entry. Those entries are what
                    // later tell a drafted objective from one the Worker added.
                    a.Objectives.Add(DraftedPath.With(o, from));
                    state.Places[o.Key] = NewPlace(from.Statement, from.Source, from.SourceLabel);
                    state.ToAccept.Add(o.Key);
                    if (type == MyPlanObjectiveType.Goal) state.Goals++;
                    else state.SupportNeeds++;
                }

                // The local functions above only capture d, so they are declared before this
                // check; nothing runs them until a domain the form holds has been found. A domain
                // the result names but the form no longer holds gets no rating, answer, objective
                // or risk.
                if (d is null) continue;

                // A rating is only taken where the domain has none. A domain already rated keeps
                // its own, and no reason is stored for it.
                if (h.Rating is { } r && !d.IsRated)
                {
                    d.NewRating = r.Rating;
                    d.IsRated = true;
                    // The reason is kept under the domain id. RatingStands later compares it with
                    // the domain's current rating to tell whether the drafted one still stands.
                    state.RatingReasons[d.LifeDomainId] = r;
                    // Only the first source backs the rating's place. With no sources, both the
                    // sentence and the label are null.
                    state.Places[RatingKey(d.LifeDomainId)] = NewPlace(r.Rating.ToString(), r.Sources.FirstOrDefault()?.Sentence, r.Sources.FirstOrDefault()?.Label);
                    state.Ratings++;
                }
                if (h.WorkingWell is { } w && string.IsNullOrWhiteSpace(d.WorkingWell))
                {
                    d.WorkingWell = w.Text;
                    state.Places[WellKey(d.LifeDomainId)] = NewPlace(w.Text, w.Source, w.SourceLabel);
                    state.WrittenAnswers++;
                }
                if (h.GetThere is { } g && string.IsNullOrWhiteSpace(d.GetThere))
                {
                    d.GetThere = g.Text;
                    state.Places[GetKey(d.LifeDomainId)] = NewPlace(g.Text, g.Source, g.SourceLabel);
                    state.WrittenAnswers++;
                }

                // Support details are only written where somebody else is
                // named as giving the support.
                if (h.SupportDetails is { } d8 && string.IsNullOrWhiteSpace(d.SupportDetails) && OthersSupporting(d) is not null)
                {
                    d.SupportDetails = d8.Text;
                    state.Places[SupportKey(d.LifeDomainId)] = NewPlace(d8.Text, d8.Source, d8.SourceLabel);
                    state.WrittenAnswers++;
                }

                // When the plan holds no objectives, no goals, support needs or risks are added,
                // even if the result carries them.
                if (s.HoldsObjectives)
                {
                    foreach (var go in h.NewGoals) AddObjective(go, MyPlanObjectiveType.Goal);
                    foreach (var ns in h.NewSupportNeeds) AddObjective(ns, MyPlanObjectiveType.SupportNeed);
                    // Risks are asked about once per domain. When the plan does not take risks, an
                    // empty list stands in, so the loop body never runs.
                    foreach (var rk in s.Takes(PlanHoldsRules.Kind.Risks) ? h.NewRisks : new List<PlanDomainDraftRiskDto>())
                    {
                        var key = AssessmentSession.NewKey("r");
                        a.Risks.Add(new PlanAssessmentRiskDto
                        {
                            Key = key,
                            IsNew = true,
                            LifeDomainId = d.LifeDomainId,
                            Summary = rk.Summary,
                            Description = rk.Description,
                            EarlyWarningSigns = rk.EarlyWarningSigns,
                            Safeguards = rk.Safeguards,
                            Category = rk.Category,
                            Action = MyPlanAssessmentRiskAction.AddToThePlan,
                        });
                        state.Places[key] = NewPlace(rk.Summary, rk.Source, rk.SourceLabel);
                        state.ToAccept.Add(key);
                        state.Risks++;
                    }
                }
            }

            // The state is stored in the extras even when nothing was laid. That makes Drafted
            // true, and Total is what tells an empty draft from a real one.
            a.Extras.WriteUpDraft = state;
            // The session is marked changed so the laid words and the draft state are saved
            // together.
            s.MarkChanged();
            return state;
        }

        /// <summary>How many places were written — counted, because a draft nothing landed in is not "drafted".</summary>
        public static int Total(PlanWriteUpDraftStateDto st) => st.Ratings + st.WrittenAnswers + st.AboutMe + st.Goals + st.SupportNeeds + st.Risks;

        /// <summary>
        /// This overload leaves out About me by passing zero for it, so that part never appears.
        /// </summary>
        public static string Breakdown(int ratings, int answers, int goals, int needs, int risks)
            => Breakdown(ratings, answers, 0, goals, needs, risks);

        /// <summary>"2 ratings · 5 written answers · 3 goals · 1 support need"</summary>
        public static string Breakdown(int ratings, int answers, int aboutMe, int goals, int needs, int risks)
            => string.Join(" · ",
                new[] { N(ratings, "rating", "ratings"), N(answers, "written answer", "written answers"), N(aboutMe, "About me section", "About me sections"), N(goals, "goal", "goals"), N(needs, "support need", "support needs"), N(risks, "risk", "risks") }
                .OfType<string>());

        public static string Breakdown(PlanWriteUpDraftStateDto st)
            => Breakdown(st.Ratings, st.WrittenAnswers, st.AboutMe, st.Goals, st.SupportNeeds, st.Risks);

        public static string When(PlanWriteUpDraftStateDto st) => st.DraftedAt.ToString("d MMM yyyy, h:mm tt");

        /// <summary>One place in the assessment that is still empty, and what would be said about it.</summary>
        public sealed record UnwrittenPlace(string Name, string Note, bool InWriteUp);

        /// <summary>
        /// Where the write-up did not write: the About me sections still empty,
        /// and the domains it touched nowhere that still lack a rating or an
        /// answer — each marked where the notes coverage names it, so it can be
        /// drafted there.
        /// </summary>
        public static IReadOnlyList<UnwrittenPlace> Unwritten(AssessmentSession s, PlanWriteUpDraftStateDto st)
        {
            var rows = new List<UnwrittenPlace>();

            // About me first — an empty section is listed, and marked where the
            // notes coverage cites it.
            foreach (var sec in AssessmentAboutMe.All.Where(sec => AboutMeEmpty(s, sec.Key)))
            {
                // A section counts as cited only when its coverage row has a non-empty source. A
                // missing row counts as not cited.
                var cited = AsmtNotesCoverageStore.Section(s, sec.Key) is { Source.Length: > 0 };
                rows.Add(new UnwrittenPlace(
                    $"About me · {sec.RailName}",
                    cited ? "Empty · Draft with Raldalio on About me" : "Empty",
                    cited));
            }

            var a = s.Assessment;
            foreach (var d in a.Domains.OrderBy(d => d.SortOrder))
            {
                var id = d.LifeDomainId;
                // A domain counts as touched if any place from this draft belongs to it, including
                // objectives and risks still in the plan. Such a domain is left out of this list
                // even if something in it is still empty.
                var touched =
                    st.Places.ContainsKey(RatingKey(id))
                    || st.Places.ContainsKey(WellKey(id))
                    || st.Places.ContainsKey(GetKey(id))
                    || st.Places.ContainsKey(SupportKey(id))
                    || a.Objectives.Any(o => o.LifeDomainId == id && st.Places.ContainsKey(o.Key))
                    || a.Risks.Any(r => r.LifeDomainId == id && st.Places.ContainsKey(r.Key));
                if (touched) continue;

                // What is actually missing here, in the terms the form names
                // them — so the list never says "not rated" of a domain that
                // has one.
                var bits = new List<string>(4);
                if (!d.IsRated) bits.Add("Not rated");
                if (string.IsNullOrWhiteSpace(d.WorkingWell)) bits.Add("How I can get there is empty");
                if (string.IsNullOrWhiteSpace(d.GetThere)) bits.Add("What I am working towards is empty");

                // A domain with nothing missing is not listed, even when the write-up never
                // reached it.
                if (bits.Count == 0) continue;

                // A domain the notes coverage names with a source is one the
                // write-up could draft on its page.
                var asked = AsmtNotesCoverageStore.Domain(s, id) is { Source.Length: > 0 };
                // The page hint comes after the missing items, so it is always the last part of
                // the note.
                if (asked) bits.Add("Draft with Raldalio on its page");

                rows.Add(new UnwrittenPlace(d.Name, string.Join(" · ", bits), asked));
            }

            return rows;
        }

        /// <summary>
        /// What is still there of the draft — recounted against the plan as it
        /// is now: ratings that still stand, drafted answers that still hold
        /// words, and drafted goals, support needs and risks still in the plan.
        /// </summary>
        public static (int ratings, int answers, int goals, int needs, int risks) StillHeld(AssessmentSession s)
        {
            // With no draft there is nothing to recount, so every count is zero.
            if (State(s) is not { } st) return default;
            var a = s.Assessment;

            // Only ratings that are still set and equal to the drafted value count. A rating
            // changed by hand drops out here even if RatingSetByHand was never called.
            var ratings = st.RatingReasons.Keys.Count(id => RatingStands(s, id));
            // An answer counts only while its drafted place remains and the field still holds
            // words. Edited words still count; cleared ones do not.
            var answers = a.Domains.Count(d => st.Places.ContainsKey(WellKey(d.LifeDomainId)) && !string.IsNullOrWhiteSpace(d.WorkingWell))
                          + a.Domains.Count(d => st.Places.ContainsKey(GetKey(d.LifeDomainId)) && !string.IsNullOrWhiteSpace(d.GetThere));
            // Objectives and risks count only while they are still in the plan under their drafted
            // key. Deleting one lowers the count.
            var goals = a.Objectives.Count(o => st.Places.ContainsKey(o.Key) && o.ObjectiveType == MyPlanObjectiveType.Goal);
            var needs = a.Objectives.Count(o => st.Places.ContainsKey(o.Key) && o.ObjectiveType == MyPlanObjectiveType.SupportNeed);
            var risks = a.Risks.Count(r => st.Places.ContainsKey(r.Key));

            return (ratings, answers, goals, needs, risks);
        }

        /// <summary>Whether the written domain still carries the rating Raldalio wrote and nobody has changed since.</summary>
        public static bool RatingStands(AssessmentSession s, int lifeDomainId)
        {
            var st = State(s);
            // Both a stored reason and an equal current rating are needed. An unrated domain, or
            // one missing from the session, is not standing.
            return st is not null && st.RatingReasons.TryGetValue(lifeDomainId, out var reason)
                && s.Domain(lifeDomainId) is { IsRated: true } d && d.NewRating == reason.Rating;
        }

        /// <summary>The reason the written rating stands on — so its sources can be shown behind "?".</summary>
        public static PlanDraftRatingDto RatingReason(AssessmentSession s, int lifeDomainId)
            => RatingStands(s, lifeDomainId) ? State(s).RatingReasons[lifeDomainId] : null;

        /// <summary>
        /// Someone set this rating by hand — so the drafted reason and its
        /// place go, since what is now there is not what the sources said.
        /// </summary>
        public static void RatingSetByHand(AssessmentSession s, int lifeDomainId)
        {
            if (State(s) is not { } st) return;
            // The place goes along with the reason, so Mark returns null for this rating and
            // Unwritten no longer counts it as touched.
            st.RatingReasons.Remove(lifeDomainId);
            st.Places.Remove(RatingKey(lifeDomainId));
        }

        /// <summary>
        /// Whether this drafted place still awaits acceptance — asked in the
        /// same terms the plan is validated on
        /// (<see cref="PlanAssessmentSubmitRules.AwaitsAcceptance"/>).
        /// </summary>
        public static bool AwaitsAcceptance(AssessmentSession s, string key)
            => PlanAssessmentSubmitRules.AwaitsAcceptance(s.Assessment, key);

        /// <summary>
        /// This counts only keys the submit rules still treat as awaiting acceptance, so keys
        /// already settled drop out without being removed from ToAccept.
        /// </summary>
        public static int AwaitingAcceptance(AssessmentSession s)
            => State(s) is { } st ? st.ToAccept.Count(key => AwaitsAcceptance(s, key)) : 0;

        public static void Accept(AssessmentSession s, string key)
        {
            if (State(s) is not { } st) return;
            // Accepting a key that is not waiting is a no-op and does not mark the session
            // changed.
            if (!st.ToAccept.Remove(key)) return;
            s.MarkChanged();
        }

        public static PlanWriteUpPlaceDto Place(AssessmentSession s, string key)
            => State(s) is { } st && st.Places.TryGetValue(key, out var p) ? p : null;

        /// <summary>
        /// The words at a drafted place, marked for what has happened to them —
        /// or null where the plan drafted nothing there.
        /// </summary>
        public static (string Sentence, string Words, string Source)? Mark(AssessmentSession s, string key, string current)
        {
            if (State(s) is not { } st || !st.Places.TryGetValue(key, out var place)) return null;
            // The text is compared after trimming on both sides and with an ordinal comparison, so
            // spacing alone does not count as an edit, but a change of case does. A null current
            // value is compared as empty text.
            var edited = place.Text is { } words && !string.Equals(words.Trim(), (current ?? string.Empty).Trim(), StringComparison.Ordinal);
            var when = st.DraftedAt.ToStamp("d MMM");
            return edited
                ? ("Edited", $"Raldalio drafted this from the write-up, {when}, and it has been changed since", place.Source)
                : ("From the write-up", $"Raldalio drafted this from the write-up, {when}", place.Source);
        }

        /// <summary>
        /// What is still missing from an objective — a review date or rungs —
        /// or null where there is <i>nothing</i> left to ask about. A support
        /// need is only asked about its review date or cadence.
        /// </summary>
        public static string MissingNote(PlanAssessmentObjectiveDto o)
        {
            // Either a review date or a cadence is enough. Drafted objectives start with no
            // cadence, so this is true unless a review date is set.
            var dateMissing = string.IsNullOrWhiteSpace(o.WhenToReview) && o.ReviewCadenceMonths is null;

            // A support need is never asked about rungs.
            if (o.ObjectiveType == MyPlanObjectiveType.SupportNeed)
                return dateMissing ? "No cadence or review date yet, and the support level is the default — check it" : null;

            var rungsMissing = PlanPath.IsEmpty(o);
            return (dateMissing, rungsMissing) switch
            {
                (true, true) => "No review date and no rungs yet",
                (true, false) => "No review date yet",
                (false, true) => "No rungs yet",
                _ => null,
            };
        }

        /// <summary>
        /// What is missing from a risk beyond its summary — the category, and
        /// the likelihood and severity — or null where nothing is.
        /// </summary>
        public static string MissingNote(PlanAssessmentRiskDto r)
        {
            var missing = new List<string>();
            if (string.IsNullOrWhiteSpace(r.Category)) missing.Add("category");
            if (r.Probability == MyPlanRiskProbability.NotSet) missing.Add("likelihood");
            if (r.Severity == MyPlanRiskSeverity.NotSet) missing.Add("severity");
            if (missing.Count == 0) return null;
            // The last two items are joined by "or". For example, all three missing gives "No
            // category, likelihood or severity yet".
            var want = missing.Count == 1 ? missing[0] : string.Join(", ", missing.Take(missing.Count - 1)) + " or " + missing[missing.Count - 1];
            return $"No {want} yet";
        }

        internal static PlanWriteUpPlaceDto NewPlace(string text, string source, string label)
            => new PlanWriteUpPlaceDto { Text = text, Source = source, SourceLabel = label };

        /// <summary>
        /// Zero gives null, so OfType&lt;string&gt; in Breakdown drops it and zero counts never
        /// show. For example, (2, 5, 0, 3, 1, 0) gives "2 ratings · 5 written answers · 3 goals · 1
        /// support need".
        /// </summary>
        internal static string N(int n, string one, string many) => n switch { 1 => $"1 {one}", 0 => null, _ => $"{n} {many}" };
    }
}
