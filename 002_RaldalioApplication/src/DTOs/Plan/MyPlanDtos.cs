/*
 * Carry plan data between layers: a routine with its timing, days, priority and targets, plus
 * ready-made display strings; an about-me section; and a hazard assessment. The assessment nests
 * sections, each holding questions, and sends its header texts and risk words alongside them.
 * Saving posts a list of answers keyed by question id. A write comes back with an optional problem
 * text and an optional refreshed assessment.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan
{
    public class PlanRoutineDto
    {
        public int Id { get; set; }
        public int? ObjectiveId { get; set; }
        public int? LifeDomainId { get; set; }
        public string Name { get; set; }
        public string? Frequency { get; set; }
        public bool CanDefer { get; set; }
        public string? Instructions { get; set; }
        public string? Safeguards { get; set; }
        public MyPlanPreferredTime When { get; set; }
        /// <summary>
        /// Until is nullable while When is not, so a routine always has a start time but may have
        /// no end time.
        /// </summary>
        public MyPlanPreferredTime? Until { get; set; }
        public MyPlanDaysOfWeek DaysSet { get; set; }
        public MyPlanRoutinePriority Priority { get; set; }
        /// <summary>
        /// All four target parts are nullable, so a routine can carry no target at all.
        /// </summary>
        public int? TargetDone { get; set; }
        public int? TargetOutOf { get; set; }
        public int? TargetTimes { get; set; }
        public MyPlanFrequencyPeriod? TargetPeriod { get; set; }
        /// <summary>
        /// The three display strings start empty rather than null, so a view can print them without
        /// a null check.
        /// </summary>
        public string PriorityDisplay { get; set; } = string.Empty;
        public string TimeDisplay { get; set; } = string.Empty;
        public string DaysDisplay { get; set; } = string.Empty;
    }

    public class PlanAboutMeDto
    {
        public string Key { get; set; }
        public string Title { get; set; } = string.Empty;
        public bool Unchanged { get; set; }
        public string? Body { get; set; }
        public DateTime? LastReviewed { get; set; }
        public string? LastReviewedBy { get; set; }
    }

    public class HazardQuestionDto
    {
        public int QuestionId { get; set; }
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// HazardOn and Answer are both nullable bools, so each has a third, unset state besides
        /// true and false.
        /// </summary>
        public bool? HazardOn { get; set; }
        public bool SkipsOn { get; set; }
        public List<int> Skips { get; set; } = new();
        public string Risk { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
        public string Mitigation { get; set; } = string.Empty;
        public bool? Answer { get; set; }
    }

    public class HazardSectionDto
    {
        public int CategoryId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Sub { get; set; } = string.Empty;
        public List<HazardQuestionDto> Questions { get; set; } = new();
    }

    public class HazardAssessmentDto
    {
        public int ClientId { get; set; }
        public string ClientFirstName { get; set; } = string.Empty;
        public int? CurrentId { get; set; }
        public int Hazards { get; set; }
        public bool CanChange { get; set; }
        /// <summary>
        /// The cell type comes from the agreements DTOs and is created here, so Cell is not null
        /// unless a caller sets it so.
        /// </summary>
        public Raldalio.Application.DTOs.Agreements.HazardCellDto Cell { get; set; } = new();
        public string ReadSub { get; set; } = string.Empty;
        public string DoSub { get; set; } = string.Empty;
        public string ConfirmLine { get; set; } = string.Empty;
        public List<HazardSectionDto> Sections { get; set; } = new();
        public List<string> RiskWords { get; set; } = new();
    }

    public class HazardAnswerRequest
    {
        public int QuestionId { get; set; }
        /// <summary>
        /// Unlike the question DTO, the answer here is a plain bool, so a JSON body without it
        /// binds as false rather than as unanswered.
        /// </summary>
        public bool Answer { get; set; }
        public string? Risk { get; set; }
        public string? Details { get; set; }
        public string? Mitigation { get; set; }
    }

    public class SaveHazardAssessmentRequest
    {
        public List<HazardAnswerRequest> Answers { get; set; } = new();
    }

    public class HazardWriteResultDto
    {
        public string? Problem { get; set; }
        public HazardAssessmentDto? Assessment { get; set; }
    }
}
