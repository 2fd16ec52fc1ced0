namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Where 'Planning ahead' looks.
/// </summary>
public class ComingUpSettings
{
    public int Id { get; set; }

    /// <summary>How far ahead it looks, in days.</summary>
    public int LookAheadDays { get; set; } = 30;

    /// <summary>Inside this many days a milestone shows its countdown chip.</summary>
    public int ChipLeadDays { get; set; } = 7;

    /// <summary>The year cards the tenant shows, whole years; 0 is not offered.</summary>
    public string Years { get; set; } = "1,5,10,15,20,25,30,35,40";

    /// <summary>Master switch: off hides the cards from every dashboard and marks the feature switched off, which switches off email URGENT card alerts with it.</summary>
    public bool Show { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
