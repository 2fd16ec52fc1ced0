using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Training;

namespace Raldalio.Core.Entities.Tenant.Training
{
    /// <summary>
    /// One course in the organisation's catalogue.
    /// </summary>
    public class TrainingCourse
    {
        public int Id { get; set; }

        [MaxLength(200)]
        public string Name { get; set; } = "";

        [MaxLength(100)]
        public string Provider { get; set; } = "";

        /// <summary>
        /// Null when the course has no type.
        /// </summary>
        public TrainingTypeCode? Type { get; set; }

        public int? Level { get; set; }

        /// <summary>
        /// For how long taking it counts; null means it never lapses.
        /// </summary>
        public int? ValidMonths { get; set; }

        /// <summary>
        /// Whether the course involves a client.
        /// </summary>
        public bool WithClient { get; set; }

        public bool IsActive { get; set; } = true;

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }
    }

    /// <summary>
    /// A course offered for a job title.
    /// </summary>
    public class TrainingCoursePosition
    {
        /// <summary>
        /// Join row between a course and a role. The pair of ids identifies it.
        /// </summary>
        public int CourseId { get; set; }

        public int RoleId { get; set; }
    }
}
