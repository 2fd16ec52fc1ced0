using Raldalio.Core.Enums;

namespace Raldalio.Core.Diagnostics
{
    // What can be done to a suggestion or fault report, at the stage it is at. Shared by the
    // server that records a report and the app that shows one.
    public static class FeedbackStages
    {
        // Whether a stage is open.
        public static bool IsOpen(FeedbackStage stage)
            => stage is FeedbackStage.New or FeedbackStage.Considering
                or FeedbackStage.Planned or FeedbackStage.NeedsMoreInfo;

        // Whether a stage is closed.
        public static bool IsClosed(FeedbackStage stage)
            => stage is FeedbackStage.Withdrawn or FeedbackStage.Done or FeedbackStage.Duplicate
                or FeedbackStage.WontDo;

        // The sender may change a report only while it is newly made and has not been answered.
        public static bool SenderMayChange(FeedbackStage stage, bool answered)
            => stage == FeedbackStage.New && !answered;

        /// <summary>
        /// Adding to a report is allowed at any open stage, including Planned and NeedsMoreInfo.
        /// </summary>
        public static bool SenderMayAdd(FeedbackStage stage)
            => IsOpen(stage);

        // A report may be withdrawn while it is open.
        public static bool SenderMayWithdraw(FeedbackStage stage)
            => IsOpen(stage);

        /// <summary>
        /// Only a withdrawn report may be sent again; a closed one of any other kind may not.
        /// </summary>
        public static bool SenderMaySendAgain(FeedbackStage stage)
            => stage == FeedbackStage.Withdrawn;

        // A fixed report may be reopened.
        public static bool SenderMayReopen(FeedbackStage stage)
            => stage == FeedbackStage.Done;
    }
}
