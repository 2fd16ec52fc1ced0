/*
 * An induction for a user under a manager, with a start date, audit fields, optional completion
 * and stop details, a string-to-int Named map, and StartAnswers defaulting to "{}". It also holds
 * a list of weekly steps, each with a number, key, opening and due dates and an optional form
 * record id.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Inductions
{
    public class Induction
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public int ManagerUserId { get; set; }

        public DateTime StartsOn { get; set; }

        public DateTime CreatedAt { get; set; }

        public int CreatedByUserId { get; set; }

        /// <summary>
        /// Non-nullable, unlike the nullable ModifiedAt on the house entities.
        /// </summary>
        public DateTime ModifiedAt { get; set; }

        public DateTime? CompletedAt { get; set; }

        public DateTime? StoppedAt { get; set; }

        public int? StoppedByUserId { get; set; }

        public string StopReason { get; set; }

        /// <summary>
        /// Named and Weeks start as empty collections rather than null, so a new instance can be
        /// added to at once.
        /// </summary>
        public Dictionary<string, int> Named { get; set; } = new Dictionary<string, int>();

        public string StartAnswers { get; set; } = "{}";

        public List<InductionWeek> Weeks { get; set; } = new List<InductionWeek>();
    }

    public class InductionWeek
    {
        public int Id { get; set; }

        public int InductionId { get; set; }

        public int Number { get; set; }

        public string WeekKey { get; set; } = "";

        public DateTime OpensOn { get; set; }

        public DateTime DueOn { get; set; }

        public int? FormRecordId { get; set; }
    }
}
