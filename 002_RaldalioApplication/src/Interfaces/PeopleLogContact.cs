using Raldalio.Core.Audit;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// How a page of the log about a client's details is dealt with, given whether that person's details are open
    /// to be looked at, and the one rule every way of reading the log is held to.
    /// </summary>
    public static class PeopleLogContact
    {
        /// <summary>The kind of person an entity is, as the log names it.</summary>
        public const string ClientKind = "Client";

        /// <summary>
        /// Leaves the page unchanged where the client's details are open to be looked at, and clears the rows that
        /// say what their details were and what they were changed to where they are not; returns how many rows
        /// were cleared.
        /// </summary>
        /// <remarks>
        /// The rows are kept rather than removed: what was changed, when, and by whom are still the keeper's own
        /// record, and an employer reading the log of their own staff should still be able to see that some of
        /// them were. Only the words of the detail go, because those words describe the person.
        /// </remarks>
        public static async Task<int> WithholdAsync(IReadOnlyCollection<UserAuditDto> entries, ContactOpenOf? openOf)
        {
            // Only a client's rows are in question here, and only those that still carry words of
            // a contact detail; a row already cleared adds no count and no lookup.
            var carrying = entries.Where(e => e.PersonKind == ClientKind
                && ProfileFieldMap.IsContactDetail(e.RelatedEntityType)
                && (e.OldValue != null || e.NewValue != null)).ToList();
            // Nothing to clear means the lookup of whose details are open is never made.
            if (carrying.Count == 0) return 0;

            // With no way to ask, every client counts as closed, so every carrying row is cleared.
            // Each person is asked about once, however many of their rows are on the page.
            IReadOnlySet<int> open = openOf == null
                ? new HashSet<int>()
                : await openOf(carrying.Select(e => e.UserId).Distinct().ToList());

            var withheld = 0;
            foreach (var e in carrying.Where(e => !open.Contains(e.UserId)))
            {
                e.OldValue = e.NewValue = null;
                // The reason a row is like this is now a fact, so the page says which one rather than
                // having to guess it from the shape of the row.
                e.IsQuiet = true;
                // A cleared row no longer shows the words as they were written.
                e.IsVerbatim = false;
                withheld++;
            }
            return withheld;
        }

        /// <summary>
        /// Clears the details on every row of the page that carries a contact detail, where the details are closed.
        /// </summary>
        public static void Withhold(IEnumerable<UserAuditDto> entries, bool closed)
        {
            if (!closed) return;
            // Unlike the paged form, this clears every contact row without asking whose details
            // are open or what kind of person the row is about, and does not mark it as no longer
            // verbatim.
            foreach (var e in entries.Where(e => ProfileFieldMap.IsContactDetail(e.RelatedEntityType)))
            {
                e.OldValue = e.NewValue = null;
                e.IsQuiet = true;
            }
        }
    }
}
