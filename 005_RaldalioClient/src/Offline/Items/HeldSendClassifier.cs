using System.Net;

namespace Raldalio.Client.Offline.Items;

// The verdict the server's answer means for a held send: a 2xx is Sent
// without carrying the words; the server's own codes are matched next;
// whatever is left is read by its status — 5xx spends an attempt while
// online, anything below 400 is an unknown outcome, 401 is SignedOut,
// 429 is Later, 426 is UpdateToSend, 408 is an unknown outcome, and any
// other 4xx needs the member.

public static class HeldSendClassifier {
    public static HeldSendVerdict Classify(HeldSendAnswer answer, bool online) {
        ArgumentNullException.ThrowIfNull(answer);

        // These endings mean no status came back to judge, so they stop before the status or code
        // is read.
        switch (answer.Ending) {
            case HeldSendEnding.NotSent:          return Stop(HeldStopReason.NotSent);
            case HeldSendEnding.OutcomeUnknown:   return Stop(HeldStopReason.OutcomeUnknown);
            case HeldSendEnding.SessionChanged:   return Stop(HeldStopReason.SessionChanged);
        }

        var status = answer.Status ?? 0;
        // The words are built before the 2xx check but a plain success drops them; only the code
        // matches below keep them.
        var said = new HeldServerSaid(answer.Status, answer.Code, answer.Message, answer.Reference) {
            // The module a wait names, kept with the words only for that code.
            Module = answer.Code == "WAITING_FOR_RALDALIO" && !string.IsNullOrWhiteSpace(answer.Module)
                ? answer.Module.Trim()
                : null,
        };

        // A 2xx: the effect already happened.
        if (status is >= 200 and < 300) return new(HeldSendVerdictKind.Sent);

        // The server's own codes win over the status, so a code on a 4xx or 5xx is judged by the
        // code, not the number.
        switch (answer.Code) {
            // The effect already happened; the words are kept for the member.
            case "SENT_SINCE_DELETED":
            case "ALREADY_SENT":
                return new(HeldSendVerdictKind.Sent, said);
            case "BUSY_TRY_AGAIN":
                return Stop(HeldStopReason.Later);
            case "WAITING_FOR_RALDALIO":
                return new(HeldSendVerdictKind.WaitForRaldalio, said);
            case "UPDATE_TO_SEND":
                return new(HeldSendVerdictKind.UpdateToSend, said);
            case "REPLAY_UNDER_VIEW_AS":
                return Stop(HeldStopReason.ViewingAs);
            case "DEVICE_BARRED":
                return Stop(HeldStopReason.Barred);
            case "KEPT_ON_BARRED":
                return new(HeldSendVerdictKind.KeptOnBarred, said);
            case "KEY_REUSED_CHANGED":
                return new(HeldSendVerdictKind.NeedsYou, said);
            // Maintenance mode stops the worker, but only on a 503.
            case "MAINTENANCE" when status == (int)HttpStatusCode.ServiceUnavailable:
                return Stop(HeldStopReason.NotSent);
        }

        // A missing status was made 0 above, so it lands in the below-400 arm as an unknown
        // outcome.
        return status switch {
            // A server error: spend an attempt while online, otherwise wait
            // for the connection.
            >= 500 => online
                ? new(HeldSendVerdictKind.SpendAttempt, said)
                : Stop(HeldStopReason.NotOnline),
            // No status, or one that is not an answer to the send.
            < 400 => Stop(HeldStopReason.OutcomeUnknown),
            (int)HttpStatusCode.Unauthorized => Stop(HeldStopReason.SignedOut),
            (int)HttpStatusCode.TooManyRequests => Stop(HeldStopReason.Later),
            (int)HttpStatusCode.UpgradeRequired => new(HeldSendVerdictKind.UpdateToSend, said),
            (int)HttpStatusCode.RequestTimeout => Stop(HeldStopReason.OutcomeUnknown),
            // Any other refusal is the member's to read.
            _ => new(HeldSendVerdictKind.NeedsYou, said),
        };
    }

    private static HeldSendVerdict Stop(HeldStopReason reason) => new(HeldSendVerdictKind.Stop, Reason: reason);
}
