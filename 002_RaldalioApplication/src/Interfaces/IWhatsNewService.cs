using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.Updates;

namespace Raldalio.Application.Interfaces
{
    public interface IWhatsNewService
    {
        /// <summary>
        /// The feed is read one sheet at a time, matching the separate per-sheet saving in
        /// MarkSeenAsync.
        /// </summary>
        Task<WhatsNewDto> GetAsync(WhatsNewSheet sheet, CancellationToken ct = default);

        /// <summary>
        /// Saves which items one person has been told about, in one sheet, and
        /// nothing else. The two sheets are saved apart, so checking the ticks
        /// each keeps records that sheet's own lines only.
        /// </summary>
        Task MarkSeenAsync(WhatsNewSheet sheet, IReadOnlyList<long> ids,
            CancellationToken ct = default);

        /// <summary>
        /// Whether the caller may hand lines to a teacher at all — and so whether
        /// the screen asks before letting one go (it decides only).
        /// </summary>
        Task<bool> CallerSendsLinesAsync(CancellationToken ct = default);

        /// <summary>
        /// Brings a saved item or a draft made somewhere else into the feed —
        /// kept where made, with who is watching it carried along.
        /// </summary>
        Task<WhatsNewPostResult> PostAsync(
            WhatsNewPostRequest request, CancellationToken ct = default);
    }
}
