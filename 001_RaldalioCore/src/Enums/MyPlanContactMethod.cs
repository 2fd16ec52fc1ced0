namespace Raldalio.Core.Enums;

/// <summary>How a check-in was made. NotDiscussed: the meeting happened but the check-in was not covered.</summary>
public enum MyPlanContactMethod
{
    /// <summary>
    /// InPerson is zero, so an unset method reads as in person.
    /// </summary>
    InPerson = 0,
    PhoneCall = 1,
    VideoCall = 2,
    Email = 3,
    NotDiscussed = 4,
    Person = InPerson,
    Phone = PhoneCall,
    Video = VideoCall,
    None = NotDiscussed,
}
