using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One participant's answer to one question. Exactly one of the two columns
/// below is set, by the question's own kind — never both;
/// verify the write endpoints against this before trusting either column's
/// null-ness alone.
/// </summary>
public class MeetingAnswer
{
    /// <summary>
    /// The answer's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Stored beside QuestionId so answers can be read per meeting directly.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// The question answered.
    /// </summary>
    public int QuestionId { get; set; }
    /// <summary>
    /// The participant who answered.
    /// </summary>
    public int ParticipantId { get; set; }
    /// <summary>Multiple choice.</summary>
    public int? OptionIndex { get; set; }
    /// <summary>Number question.</summary>
    public decimal? Number { get; set; }
    /// <summary>
    /// Server time of arrival; Millis is measured from the question's opening to this.
    /// </summary>
    public DateTime AnsweredAt { get; set; }
    /// <summary>Milliseconds from when this question opened to when this answer arrived, server clock only, never the client's.</summary>
    public int Millis { get; set; }
    /// <summary>
    /// Decided when the answer is stored; a wrong answer earns 0 points.
    /// </summary>
    public bool IsRight { get; set; }
    /// <summary>Speed score: full value at Millis 0, linear in between, 0 at the limit.</summary>
    public int Points { get; set; }
}
