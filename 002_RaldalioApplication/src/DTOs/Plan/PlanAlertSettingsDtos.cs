/*
 * Data shapes for plan alerts: a settings read model, a settings update request, and a request to
 * dismiss one alert for an objective. The read model gives each alert a nullable timestamp and,
 * for three of them, a current, seed and full list of values, while the update request sends each
 * alert as an on/off flag.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan;

public class PlanAlertSettingsDto
{
    public DateTime? BarriersOnSince { get; set; }
    public int BarrierThreshold { get; set; }
    /// <summary>
    /// Starts as an empty list, so a reader that never fills it sees no entries instead of null.
    /// </summary>
    public List<int> AllBarrierThresholds { get; set; } = new();
    public int SeedBarrierThreshold { get; set; }

    public DateTime? StalledOnSince { get; set; }
    public int StalledWeeks { get; set; }
    public List<int> AllStalledWeeks { get; set; } = new();
    public int SeedStalledWeeks { get; set; }

    public DateTime? NoJournalsOnSince { get; set; }
    public int NoJournalsWeeks { get; set; }
    public List<int> AllNoJournalsWeeks { get; set; } = new();
    public int SeedNoJournalsWeeks { get; set; }

    public DateTime? RiskConcernOnSince { get; set; }
    public DateTime? RoutinesOnSince { get; set; }
}

public class UpdatePlanAlertSettingsRequest
{
    /// <summary>
    /// Only barriers, stalled and no-journals send a number with their flag, matching the three
    /// read-model alerts that carry values.
    /// </summary>
    public bool BarriersOn { get; set; }
    public int BarrierThreshold { get; set; }
    public bool StalledOn { get; set; }
    public int StalledWeeks { get; set; }
    public bool NoJournalsOn { get; set; }
    public int NoJournalsWeeks { get; set; }
    public bool RiskConcernOn { get; set; }
    public bool RoutinesOn { get; set; }
}

public class DismissPlanAlertRequest
{
    public int ObjectiveId { get; set; }
    public MyPlanAlertKind Kind { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null when the body leaves it out.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
}
