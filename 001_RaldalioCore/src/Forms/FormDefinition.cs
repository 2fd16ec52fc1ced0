/*
 * Declares immutable form definition records: field limits, quiz questions, a quiz pass test, and
 * steps holding who acts, decisions, who is told when done, and actions. They hold data only.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Forms
{
    /// <summary>
    /// Field checks (ranges in a form).
    /// </summary>
    public sealed record FormLimits
    {
        /// <summary>
        /// A null limit leaves that check unset; decimal keeps a Step such as 0.1 exact.
        /// </summary>
        public decimal? Min { get; init; }
        public decimal? Max { get; init; }
        public decimal? Step { get; init; }
        public string NotMore { get; init; }
        public string Earliest { get; init; }
        public string Latest { get; init; }
        public int? Fewest { get; init; }
        public int? Most { get; init; }
        public string MustBe { get; init; }
        public string MustBeWords { get; init; }
    }

    /// <summary>Question text for a step quiz.</summary>
    public sealed record FormQuizQuestionDef
    {
        /// <summary>
        /// Text and list members default to empty rather than null, while the link, video and
        /// document members stay null unless given.
        /// </summary>
        public string Question { get; init; } = "";

        public bool Several { get; init; }

        /// <summary>
        /// Record equality compares this list by reference, so equal answers in separate lists make
        /// two questions unequal.
        /// </summary>
        public List<string> Correct { get; init; } = new();
        public string Right { get; init; } = "";
        public bool RetryWhenWrong { get; init; }

        public string Reading { get; init; }
        public string LinkLabel { get; init; }
        public string LinkUrl { get; init; }
        public string VideoLabel { get; init; }
        public string VideoUrl { get; init; }

        public Guid? DocumentId { get; init; }

        public string DocumentName { get; init; }
    }

    /// <summary>A pass mark test on a step.</summary>
    public sealed record FormQuizDef(int PassMark, int Attempts, int DueDays);

    public sealed record FormStepDef
    {
        public string Key { get; init; } = "";
        public string Name { get; init; } = "";
        /// <summary>
        /// A with expression copies these references shallowly, so a copied step shares its Who
        /// object and lists with the original.
        /// </summary>
        public FormWho Who { get; init; } = new FormWho();
        public List<FormDecision> Decisions { get; init; } = new();

        public int? TargetHours { get; init; }

        public bool System { get; init; }

        public bool Optional { get; init; }

        public string ApproveWord { get; init; }

        public int? IssuesPropertyTypeId { get; init; }

        public string IssuesLabel { get; init; }

        public List<FormWho> ToldWhenDone { get; init; } = new();

        public List<FormStepAction> Actions { get; init; } = new();
    }
}
