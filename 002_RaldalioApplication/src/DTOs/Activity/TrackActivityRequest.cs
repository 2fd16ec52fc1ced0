/*
 * Carries one activity report sent by the mobile or web app: what kind of activity, which screen,
 * and optional action, details, outcome, error, duration and previous screen. The constructor and
 * Deconstruct take and return the same eight values in the same order.
 */
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Activity;

/// <summary>
/// Request to track an activity from the mobile/web app.
/// </summary>
public record TrackActivityRequest
{
    /// <summary>
    /// Only the activity type and screen are required; a call with just those two records a
    /// successful event, with every other value left null.
    /// </summary>
    public TrackActivityRequest(ActivityType ActivityType, string Screen, string? Action = null, object? Details = null, bool Success = true, string? ErrorMessage = null, int? DurationMs = null, string? PreviousScreen = null)
    {
        this.ActivityType = ActivityType;
        this.Screen = Screen;
        this.Action = Action;
        this.Details = Details;
        this.Success = Success;
        this.ErrorMessage = ErrorMessage;
        this.DurationMs = DurationMs;
        this.PreviousScreen = PreviousScreen;
    }

    /// <summary>
    /// These properties are init-only, so a copy with changes is made with a `with` expression.
    /// </summary>
    public ActivityType ActivityType { get; init; }
    public string Screen { get; init; }
    public string? Action { get; init; }
    public object? Details { get; init; }
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public int? DurationMs { get; init; }
    public string? PreviousScreen { get; init; }

    /// <summary>
    /// Deconstruction must take all eight values, in constructor order.
    /// </summary>
    public void Deconstruct(out ActivityType ActivityType, out string Screen, out string? Action, out object? Details, out bool Success, out string? ErrorMessage, out int? DurationMs, out string? PreviousScreen)
    {
        ActivityType = this.ActivityType;
        Screen = this.Screen;
        Action = this.Action;
        Details = this.Details;
        Success = this.Success;
        ErrorMessage = this.ErrorMessage;
        DurationMs = this.DurationMs;
        PreviousScreen = this.PreviousScreen;
    }
};
