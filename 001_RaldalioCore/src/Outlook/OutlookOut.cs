namespace Raldalio.Core.Outlook;

/// <summary>
/// One value written into an Outlook calendar: its key, what it says, when it is and where.
/// </summary>
public sealed record OutlookOut
{
    /// <summary>
    /// Equality as a record covers these seven values. Hash is derived from them and is not stored.
    /// </summary>
    public OutlookOut(string Key, string Subject, System.DateTime Start, System.DateTime End, bool AllDay, string? Location, string Body)
    {
        this.Key = Key;
        this.Subject = Subject;
        this.Start = Start;
        this.End = End;
        this.AllDay = AllDay;
        this.Location = Location;
        this.Body = Body;
    }

    /// <summary>
    /// The properties are init-only, so a with-expression gives a new value. Hash is recomputed on
    /// each read, so it always matches the current fields.
    /// </summary>
    public string Key { get; init; }
    public string Subject { get; init; }
    public System.DateTime Start { get; init; }
    public System.DateTime End { get; init; }
    public bool AllDay { get; init; }
    public string? Location { get; init; }
    public string Body { get; init; }
    /// <summary>A hash of what is written into Outlook for this value.</summary>
    public string Hash => OutlookCalendarRules.HashOf(this);

    /// <summary>
    /// The out order is the constructor's order. Keep the two the same if either changes.
    /// </summary>
    public void Deconstruct(out string Key, out string Subject, out System.DateTime Start, out System.DateTime End, out bool AllDay, out string? Location, out string Body)
    {
        Key = this.Key;
        Subject = this.Subject;
        Start = this.Start;
        End = this.End;
        AllDay = this.AllDay;
        Location = this.Location;
        Body = this.Body;
    }
}
