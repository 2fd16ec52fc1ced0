/*
 * Carries the Coming Up show flag, two day counts and a list of years; Years defaults to an empty
 * list.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

/// <summary>Settings for the Coming Up section.</summary>
public class UpdateComingUpSettingsRequest
{
    public bool Show { get; set; }
    public int LookAheadDays { get; set; }
    public int ChipLeadDays { get; set; }
    public List<int> Years { get; set; } = new();
}
