using EvtaRel.UI.AppFeedback;

namespace EvtaRel.UI.Services
{
    /// <summary>
    /// Carries the shell's own sign out and View As actions into the pages it hosts,
    /// registered once by the shell and obtained per page. With no action set,
    /// the calls do nothing.
    /// </summary>
    public sealed class ShellActions
    {
        public Func<Task>? SignOut { get; set; }
        public Func<Task>? ViewAs { get; set; }
        public Func<bool>? CanViewAs { get; set; }
        public Func<string?>? ViewAsLabel { get; set; }
        public Func<FeedbackOpening, Task>? Feedback { get; set; }
        /// <summary>
        /// With no action registered this returns a finished task, so callers can always await it.
        /// </summary>
        public Task SignOutAsync() => SignOut?.Invoke() ?? Task.CompletedTask;
        public Task FeedbackAsync(FeedbackOpening opening) => Feedback?.Invoke(opening) ?? Task.CompletedTask;
    }
}
