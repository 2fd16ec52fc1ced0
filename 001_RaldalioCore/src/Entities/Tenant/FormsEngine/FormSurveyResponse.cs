using System;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One completed answer to a survey send.
/// </summary>
public class FormSurveyResponse
{
    public Guid Id { get; set; }

    public int SendId { get; set; }

    /// <summary>The person who answered, when known.</summary>
    public int? UserId { get; set; }

    public DateTime? AnsweredAt { get; set; }
}
