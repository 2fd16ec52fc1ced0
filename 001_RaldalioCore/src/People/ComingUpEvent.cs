using System;

namespace Raldalio.Core.People;

/// <summary>
/// One anniversary of something a record holds, for the home page's
/// Coming up block — the birthday of the person themselves, of a
/// person's own contact, or of a relationship's contact.
///
/// Kind is what ^kind naming switches on, and it is the whole of how
/// the three differ: each reads the same columns of a different table,
/// written the way its form writes them, by a query in
/// ClientCalendarService that this type has no opinion on.  Reported
/// even without a date, because three dozen of a client's contacts
/// have no date and were not built into it.
///
/// Days is days away today, and is only used to order within a kind -
/// a person's own record always comes before anyone else's, and the
/// rest are ordered by when they fall and then by name.  The name is
/// not carried here, for the same reason a contact's is not: it is
/// shaped differently on each record, and its order in the query's
/// string is the order it is joined in, so an organisation-only
/// contact - whose three name fields may all be empty - is exactly
/// what a caller compares by, and says nothing.
///
/// Years is age in years for a birthday, as of the date the dates fall
/// on, and so as of Days days from today; a person whose date is not
/// on record falls out of the query rather than being given an age from
/// the table default.  It is null for everything else - nothing about
/// another person's age is the point of any of the three, and reading
/// it out of the day falls to whoever formats it.
/// </summary>
public sealed record ComingUpEvent(
    ComingUpKind Kind,
    DateTime Date,
    int Days,
    int? Years);
