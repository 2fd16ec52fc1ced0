namespace Raldalio.Core.Enums
{
    /// <summary>
    /// What kind of record did someone look at - what they did with it.
    /// </summary>
    public enum RecordAccessKind
    {
        /// <summary>Seen on holding it - opened whole.</summary>
        Viewed = 1,
        /// <summary>It came back as a list or a row, not opened whole.</summary>
        Listed = 2,
        /// <summary>Put out as a document.</summary>
        Exported = 3,
        /// <summary>Looked at, and the request was refused - the look still counted.</summary>
        Refused = 4,
        /// <summary>
        /// Pulled down to the device. What the person then does with the copy afterwards happens
        /// in their own app - <see cref="LeftDevice"/> is what the app names when it can hear of
        /// that leaving.
        /// </summary>
        CopiedToDevice = 5,
        /// <summary>
        /// The device said the copy had left the app. This is a trace only, never the statement
        /// of what it was sent to, and never a proof that it arrived.
        /// </summary>
        LeftDevice = 6,
    }
}
