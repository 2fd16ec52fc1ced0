namespace Raldalio.Core.Roster
{
  /// <summary>
  /// Values start at 1, so a zero byte matches no member and shows the field was never set.
  /// </summary>
  public enum WorkCheckIn : byte
  {
    None = 1,
    Phone = 2,
    Attended = 3,
    Required = Attended,
    NoCheckIn = None,
  }
  public enum WorkCategory : byte
  {
    Support = 1,
    Sleepover = 2,
    Coordination = 3, // Coordinating or scheduling
    Review = 4, // Reviewing
    StaffTime = 5, // Staff time without anyone
    Supervision = 6, // Supervision
    Meeting = 7, // A staff meeting
    Office = 8,
    Placeholder = 9,
    Overnight = Sleepover,
    Sleeping = Sleepover,
    Response = Sleepover,
}
  public enum WorkClientRule : byte
  {
    None = 1,
    Optional = 2,
    Required = 3,
    ForbidClient = None,
    RequireClient = Required,
  }
  /// <summary>
  /// What happens to the unrostered work when the worker is on leave.
  /// </summary>
  public enum WorkOnLeave : byte
  {
    Removed = 1,
    OpensForCover = 2
  }
  /// <summary>
  /// Which field decides the pay code for a work type.
  /// </summary>
  public enum WorkPayCodeFrom : byte
  {
    Kind = 1,
    Funding = 2
  }

  /// <summary>
  /// Whether and how kilometres can be claimed against unrostered work of this type.
  /// </summary>
  public enum WorkKmPolicy : byte
  {
    None = 1,
    Routed = 2,
    ClaimedOnly = 3,
    Omit = Routed,
    DeductHomeLeg = Routed,
    Office = 5,
    Unresolved = 6,
  }
}
