/*
 * Holds one picture's data as its id, its content type and its bytes encoded as Base64 text.
 */
namespace Raldalio.Application.DTOs.Meetings
{
    public class MeetingPictureContentDto
    {
        public int Id { get; set; }
        public string ContentType { get; set; } = string.Empty;
        public string Base64 { get; set; } = string.Empty;
    }
}
