namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>A support need or goal on a client's plan: what it says, what staff do, and its safeguards.</summary>
public class PlanObjective
{
    public int Id { get; set; }
    public string? Statement { get; set; }
    public string? WhatStaffDo { get; set; }
    public string? Safeguards { get; set; }
}
