namespace Raldalio.Core.Visitors
{
  /// <summary>
  /// The lengths the office works to for a visitor. A welcome line is for
  /// a board or a screen in the foyer: what this is, and who it is for,
  /// then out of the door. Fire safety and health and safety are longer
  /// because they are the part that has to be read twice and remembered.
  /// </summary>
  public static class VisitorOfficeLimits
  {
    public const int WelcomeLine = 200;
    /// <summary>
    /// Fire safety and health and safety share this one limit, five times the welcome line.
    /// </summary>
    public const int SafetyWords = 1000;
    public const int Mobile = 30;
    public const string StandardFireSafety = "If we need to leave the building, " +
        "please follow a staff member to the nearest fire exit and wait at the " +
        "safe zone. Stay there until the fire warden gives the all clear.";
    /// <summary>
    /// These texts are consts, so their wording is copied into each calling assembly and changes
    /// there only when it is rebuilt.
    /// </summary>
    public const string StandardHealthSafety = "We keep this a safe place for " +
        "everyone, as the Health and Safety at Work Act 2015 asks. If you notice a " +
        "hazard, please tell the person you are seeing.";
  }
}
