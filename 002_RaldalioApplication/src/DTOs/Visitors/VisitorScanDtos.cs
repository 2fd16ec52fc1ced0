using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Visitors;

/// <summary>What the Visitor app shows when a visitor opens the office's link.</summary>
public class VisitorScanStart
{
    public int OfficeId { get; set; }
    public string OfficeName { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public List<VisitorHostDto> Hosts { get; set; } = new();
    /// <summary>
    /// IsStaff and SignedIn are separate flags, so the page can tell staff from visitors and see an
    /// existing sign-in.
    /// </summary>
    public bool IsStaff { get; set; }
    public bool SignedIn { get; set; }
}

/// <summary>What the visitor tells the Visitor app when they sign in.</summary>
public class VisitorScanRequest
{
    public string Code { get; set; } = string.Empty;

    /// <summary>Who they came to see. Null when there was nobody to choose.</summary>
    public int? HostUserId { get; set; }

    /// <summary>They asked for assistance.</summary>
    public bool NeedsAssistance { get; set; }
}

/// <summary>The result of signing in from your own device.</summary>
public class VisitorScanResult
{
    public bool SignedIn { get; set; }
    public string OfficeName { get; set; } = string.Empty;
    public DateTime At { get; set; }
    /// <summary>
    /// Nullable to match a sign-in where HostUserId was null.
    /// </summary>
    public string? HostName { get; set; }
    public bool HostAlerted { get; set; }
}
