/*
 * Reasons a report could not be sent, from a repeat attempt to Other.
 */
namespace EvtaRel.UI.Services.Diagnostics;

public enum ReportSendFailure
{
    Repeat,
    NotConnected,
    TimedOut,
    CutOff,
    NoSession,
    ViewingAs,
    Busy,
    ServerFault,
    Refused,
    NoClient,
    AppEnded,
    EndedWhileSending,
    Other,
}
