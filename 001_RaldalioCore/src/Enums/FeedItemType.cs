/*
 * Feed item kinds; Note is another name for SiteNote, value one.
 */
namespace Raldalio.Core.Enums;

public enum FeedItemType
{
    SiteNote = 1,
    Hazard = 2,
    Incident = 3,
    Note = SiteNote,
}
