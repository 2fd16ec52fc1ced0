using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The proceeding's deck — pictures the conductor adds, and an import from a documents' list file. A picture
/// is filed in the documents system, kept alongside its thumbnail as provenance, and lives exactly as long as
/// the proceeding.
/// </summary>
public interface IMeetingDeckService
{
    /// <summary>Converted and filed; the deck item is appended. Throws on a format the conversion can't read.</summary>
    Task<MeetingPictureDto> AddPictureAsync(int meetingId, string fileName, Stream content, long length);

    /// <summary>The converted image itself; null when the picture isn't this one's.</summary>
    Task<MeetingPictureContentDto?> GetPictureAsync(int meetingId, int pictureId);

    /// <summary>
    /// One deck per uploaded file — each item filed, then the list filed as provenance only; the import never
    /// fails part-way: a file that can't be read says so in Failed and the rest proceed. Every file is tried —
    /// none silently ignored. Only when NONE could be read at all does the endpoint refuse, and then the nothing
    /// lands.
    /// </summary>
    Task<MeetingImportResultDto> ImportAsync(int meetingId, string fileName, Stream content, long length);
}
