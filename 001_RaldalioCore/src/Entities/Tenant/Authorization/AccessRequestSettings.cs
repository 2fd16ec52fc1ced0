using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>Singleton settings for the access request flow. The seed ships these defaults.</summary>
public class AccessRequestSettings
{
    /// <summary>
    /// Single row; the seed supplies the defaults below.
    /// </summary>
    public int Id { get; set; }

    /// <summary>True means every direct reviewer of the subject is a decider.</summary>
    public bool EveryDecider { get; set; }

    /// <summary>When false, an approver of any level may grant.</summary>
    public bool DeciderMustOutrank { get; set; } = true;

    /// <summary>The access length: days, a choice by rank, or end of day.</summary>
    public ReasonAccessLength ReasonLength { get; set; } = ReasonAccessLength.RestOfDay;

    /// <summary>The number of days when that length is Days.</summary>
    public int Length { get; set; } = 7;

    /// <summary>The hour where that length is End of day. 24 is 00:00 the next day.</summary>
    public int EndOfDayHour { get; set; } = 24;

    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
    public bool ReasonsEnforced { get; set; }
}
