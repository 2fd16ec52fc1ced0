using Raldalio.Client.Meetings;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The meeting screen. It is the same on a phone in the room and on a screen at the front.
/// It holds no meeting state of its own and sends nothing back: it reads the screen state
/// and lays it out.
/// </summary>
[Layout(typeof(MeetingStageLayout))]
[Route("/meetings/{Id:int}/screen")]
public partial class MeetingScreenPage;
