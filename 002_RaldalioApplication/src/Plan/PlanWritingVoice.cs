using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Plan
{
    /// <summary>The voice a plan was written in. Only 'first' and 'third' are recognised;
    /// anything else, or nothing saved, falls back to the default. We follow what was saved,
    /// because a plan has to say back what its writer told us rather than what we'd
    /// prefer.
    ///
    /// Each section of a plan has its own writing voice. The person chose them once, so
    /// they are what the heading should say, rather than a guess from the DTO or a constant
    /// in the template.</summary>
    public static class PlanWritingVoice
    {
        public enum Part { AboutMe, Domain, Goal, SupportNeed, Risk, Narrative = AboutMe, Outcome = Goal, Strategy = SupportNeed }

        public const string First = "first";
        public const string Third = "third";

        public static string Default(Part part) => First;

        public static string Of(PlanAssessmentExtrasDto? extras, Part part)
        {
            var o = extras?.WrittenAs;
            // Risk is the fallback arm, so a Part value outside the five named ones reads the
            // risks' voice.
            var voice = part switch
            {
                Part.AboutMe      => o?.AboutMe,
                Part.Domain       => o?.Domain,
                Part.Goal         => o?.Goals,
                Part.SupportNeed  => o?.SupportNeeds,
                _                 => o?.Risks,
            };
            // Any saved value other than exactly "first" or "third", including a differently cased
            // one, reads as the default, so callers never see an unrecognised voice.
            return voice is First or Third ? voice : Default(part);
        }

        /// <summary>Set one rather than write the record directly, so only a recognised voice
        /// is ever stored and the record is created on first use.</summary>
        public static void Set(PlanAssessmentExtrasDto extras, Part part, string voice)
        {
            // An unrecognised voice is dropped silently and leaves any earlier choice in place;
            // the record is not created for it either.
            if (voice is not (First or Third)) return;
            // The voice record is created only when a recognised voice is about to be written.
            var o = extras.WrittenAs ??= new PlanWritingVoiceDto();
            switch (part)
            {
                case Part.AboutMe:      o.AboutMe = voice;      break;
                case Part.Domain:       o.Domain = voice;       break;
                case Part.Goal:         o.Goals = voice;        break;
                case Part.SupportNeed:  o.SupportNeeds = voice; break;
                // Mirrors the read in Of: anything not matched above is stored as the risks'
                // voice.
                default:                o.Risks = voice;        break;
            }
        }

        /// <summary>Which Setup card a support card's voice hangs off. A support need follows the
        /// support needs' voice; everything else follows the goals' voice.</summary>
        public static Part PartOf(MyPlanObjectiveType type) =>
            type == MyPlanObjectiveType.SupportNeed ? Part.SupportNeed : Part.Goal;

        /// <summary>The plain name a section's voice is heard by. These words appear in the
        /// heading and in the setup line next to it.</summary>
        public static string Name(Part part) => part switch
        {
            Part.AboutMe      => "About me",
            Part.Domain       => "The domain writing",
            Part.Goal         => "Goals",
            Part.SupportNeed  => "Support needs",
            _                 => "Risks",
        };

        /// <summary>The extra line a section carries under its heading. Only the domain
        /// writing gets one; every other section has none.</summary>
        public static string? Hint(Part part) => part == Part.Domain
            ? "How I can get there, What I am working towards, How they're supported"
            : null;

        /// <summary>The voice in plain words: "First person" for the first person, "Third
        /// person" for anything else.</summary>
        public static string Words(string voice) =>
            voice == First ? "First person" : "Third person";

        /// <summary>The Setup choices, in plain words, in the order the sections are given.
        /// Empty when none of the given sections has a voice to name.</summary>
        /// <param name="extras">Setup.</param>
        /// <param name="parts">Which sections the document has; only those are named.</param>
        public static string SetupLine(PlanAssessmentExtrasDto? extras, IReadOnlyCollection<Part> parts)
        {
            // About me keeps its capital because it is a name; other sections are lowered to sit
            // mid-sentence.
            static string Lower(Part p) => p == Part.AboutMe ? "About me" : Name(p).ToLowerInvariant();

            // Of always returns First or Third, so every given section lands in exactly one of
            // these two lists.
            var first = parts.Where(p => Of(extras, p) == First).Select(Lower).ToList();
            var third = parts.Where(p => Of(extras, p) == Third).Select(Lower).ToList();

            var said = new List<string>(2);
            // First-person sections are named before third-person ones, each list kept in the
            // order of parts.
            if (first.Count > 0) said.Add(PlanHoldsRules.And(first) + " in the first person");
            if (third.Count > 0) said.Add(PlanHoldsRules.And(third) + " in the third person");
            var joined = string.Join("; ", said);
            // Only the first letter of the joined text is raised. For example, goals in the first
            // person alone gives "Written as set in Setup: Goals in the first person."
            return joined.Length == 0
                ? string.Empty
                : "Written as set in Setup: " + char.ToUpperInvariant(joined[0]) + joined[1..] + ".";
        }

        /// <summary>Every section a document has room for, in the order its pages give them.</summary>
        public static readonly IReadOnlyList<Part> Parts =
            [Part.AboutMe, Part.Domain, Part.Goal, Part.SupportNeed, Part.Risk];

        /// <summary>The writing a plan's form offers, in the order its pages give it to you.
        ///
        /// Bound to what the plan holds: About me and the domain writing always, then goals,
        /// support needs and risks only where the plan takes that kind of record.</summary>
        public static IReadOnlyList<Part> PartsFor(PlanHoldsRules.Holds holds)
        {
            // About me and the domain writing are offered whatever the plan holds.
            var parts = new List<Part> { Part.AboutMe, Part.Domain };
            // Sections are added in page order, so the result always matches the order of Parts.
            if (holds.Takes(PlanHoldsRules.Kind.Goal))        parts.Add(Part.Goal);
            if (holds.Takes(PlanHoldsRules.Kind.SupportNeed)) parts.Add(Part.SupportNeed);
            if (holds.Takes(PlanHoldsRules.Kind.Risk))        parts.Add(Part.Risk);
            return parts;
        }
    }
}
