using System;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One person a survey went to, with how it stands for them: answered, or
/// passed over with "not now" (<see cref="NotNowAt"/>).
/// </summary>
public class FormSurveyRecipient
{
    public int Id { get; set; }

    public int SendId { get; set; }

    public int UserId { get; set; }

    /// <summary>
    /// Answered and NotNowAt are kept apart, so a "not now" can sit beside a later answer.
    /// </summary>
    public bool Answered { get; set; }

    public DateTime? NotNowAt { get; set; }
}
