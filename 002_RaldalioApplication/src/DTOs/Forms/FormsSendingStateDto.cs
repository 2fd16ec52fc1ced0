/*
 * Immutable record reporting whether sending is on, channel readiness with a note, and whether it
 * may change.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record FormsSendingStateDto(
    bool On,
    bool ChannelReady,
    string ChannelNote,
    bool CanChange);
