/*
 * Builds the attach-files panel of the training drawer: Plans walks every row in _attach and works
 * out the course, shared new-course draft, type choice, state and message that Save would use, and
 * FileRows renders one block per plan. The pickers in each block write straight into the row's
 * fields and flags (CoursePicked, NewPicked, MeanAnswer, PersonPicked, DatePicked), so nothing is
 * cached per row and the next call to Plans reflects every edit. Drafts in _drafts and type
 * choices in _typeChoices outlive each call, keyed by new-course key and course id, so what the
 * member typed into them survives re-planning. ReadyRows narrows plans to those Save would act on,
 * and Clash groups those by person and ClashKey to find duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer : ComponentBase, IDisposable
{
    /// One block per attached file: its name, what was read from it, and the
    /// person, course, client and date the record would be saved with.
    private RenderFragment FileRows(IReadOnlyList<AttachPlan> rows) => builder =>
    {
        // Sequence numbers are fixed literals per source position, not counters, so every loop
        // iteration reuses them and Blazor's diff can still match each position across renders; a
        // new element needs numbers not used elsewhere here.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tp-list");
        foreach (var p in rows)
        {
            var r = p.Row;
            // While a file is still being read the tone is empty, and passing null rather than ""
            // below leaves the data-t attribute off.
            var tone = r.Reading ? "" : p.Tone;
            // A refused reading shows only what is wrong with it.
            var refused = !r.Reading && TrainingWords.AttachRefused(p.State);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "af-row");
            builder.AddAttribute(4, "data-t", tone.Length > 0 ? tone : null);

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "af-f");
            builder.AddAttribute(7, "title", r.File.Name);
            builder.AddContent(8, r.File.Name);
            builder.CloseElement();

            // ReadLine returns "" for failed, non-certificate or missing readings, so this span
            // only appears for a usable certificate.
            var read = ReadLine(r);
            if (read is { Length: > 0 })
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "af-read");
                builder.AddContent(11, read);
                builder.CloseElement();
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "af-h");
            // A row still reading gets a fixed status here, and because both later branches
            // require !r.Reading it shows no message or fields.
            if (r.Reading)
            {
                builder.AddMarkupContent(14, "<span class=\"af-st\"><i></i>Reading…</span>");
            }
            else
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "af-st");
                builder.AddAttribute(17, "data-t", tone.Length > 0 ? tone : null);
                builder.AddMarkupContent(18, "<i></i>");
                builder.AddContent(19, p.Word);
                builder.CloseElement();
            }
            builder.AddMarkupContent(20, "<span style=\"flex:1\"></span>");
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "dlink");
            builder.AddAttribute(24, "title", "Leave this file out");
            builder.AddAttribute(25, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _attach.Remove(r); }));
            builder.AddContent(26, "Remove");
            builder.CloseElement();
            builder.CloseElement();

            // A failed reading only gets this line when it carries a Problem; a failure without
            // one shows nothing extra.
            if (r.Read is { Read: false } seen && seen.Problem is { } problem)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "af-m");
                builder.AddContent(29, "Not read: ");
                builder.AddContent(30, problem);
                builder.CloseElement();
            }

            if (refused)
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "af-m");
                builder.AddContent(33, p.Say);
                builder.CloseElement();
            }
            else if (!r.Reading)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "af-g");

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "dfield wide");
                // data-ask="1" marks a field that still needs an answer; here that is a row with
                // no person yet.
                builder.AddAttribute(38, "data-ask", r.UserId is null ? "1" : null);
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "dlabrow");
                builder.AddMarkupContent(41, "<span class=\"dlab\">Person</span>");
                if (PersonTag(r) is { } who)
                {
                    builder.OpenElement(42, "span");
                    builder.AddAttribute(43, "class", "dtag");
                    builder.AddContent(44, who);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenComponent<TrainingPick>(45);
                builder.AddComponentParameter(46, "Items", PersonItems);
                builder.AddComponentParameter(47, "Value", r.UserId?.ToString());
                builder.AddComponentParameter(48, "Label", "Person");
                builder.AddComponentParameter(49, "Placeholder", "Choose the person");
                builder.AddComponentParameter(50, "NoMatch",
                    new Func<string, string>(t => "No one matches “" + t + "”"));
                builder.AddComponentParameter(51, "OnPick",
                    EventCallback.Factory.Create<string>(this, v =>
                    {
                        // A value that is not a number clears the person. Setting PersonPicked
                        // makes PersonTag return null, and FromFileName is dropped because the
                        // person no longer comes from the file name.
                        r.UserId = int.TryParse(v, out var x) ? x : null;
                        r.FromFileName = false;
                        r.PersonPicked = true;
                    }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "dfield wide");
                // A row set to a new course is not asking for a course id, so it is not marked
                // even though CourseId is null.
                builder.AddAttribute(54, "data-ask", p.CourseId is null && !p.IsNew ? "1" : null);
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "dlabrow");
                builder.AddMarkupContent(57, "<span class=\"dlab\">Training</span>");
                if (CourseTag(p) is { } how)
                {
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "dtag");
                    builder.AddContent(60, how);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenComponent<TrainingPick>(61);
                builder.AddComponentParameter(62, "Items", RowCourseItems(p));
                // "new" is the value of the new-course entry, which PickRowCourse turns into
                // NewPicked.
                builder.AddComponentParameter(63, "Value", p.IsNew ? "new" : p.CourseId?.ToString());
                builder.AddComponentParameter(64, "Label", "Training");
                builder.AddComponentParameter(65, "Placeholder", "Search every course");
                builder.AddComponentParameter(66, "NoMatch", new Func<string, string>(CourseNoMatchAll));
                // The new-course entry is offered only to viewers who may add courses; null leaves
                // the list without it.
                builder.AddComponentParameter(67, "Last", Viewer.CanAddCourse ? NewCourseItem : null);
                builder.AddComponentParameter(68, "OnPick",
                    EventCallback.Factory.Create<string>(this, v => PickRowCourse(r, v)));
                builder.CloseComponent();
                builder.CloseElement();

                // AsksClient comes from Plans and is already false for refused rows and rows
                // waiting on another answer.
                if (p.AsksClient)
                {
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "dfield wide");
                    builder.AddAttribute(71, "data-ask", r.ClientId is null ? "1" : null);
                    builder.AddMarkupContent(72, "<span class=\"dlabrow\"><span class=\"dlab\">Client</span></span>");
                    builder.OpenComponent<TrainingPick>(73);
                    builder.AddComponentParameter(74, "Items", ClientItems);
                    builder.AddComponentParameter(75, "Value", r.ClientId?.ToString());
                    builder.AddComponentParameter(76, "Label", "Client");
                    builder.AddComponentParameter(77, "Placeholder", "Choose the client");
                    builder.AddComponentParameter(78, "NoMatch", new Func<string, string>(ClientNoMatch));
                    builder.AddComponentParameter(79, "OnPick",
                        EventCallback.Factory.Create<string>(this, v =>
                        {
                            r.ClientId = int.TryParse(v, out var x) ? x : null;
                        }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // The stacked area appears when a near match is still open to answer, a course
                // needs its type chosen, or the row has a new course.
                if ((p.Mean is not null && !r.CoursePicked) || p.Choice is not null || p.IsNew)
                {
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "dfield wide nc-stack");
                    if (p.Mean is { } shown && !r.CoursePicked)
                    {
                        // The answer callback stores straight into MeanAnswer, which Plans reads
                        // as "course" or "new" on the next pass.
                        builder.AddContent(82, MeanChoice(shown, r.Read?.TitleAsPrinted, r.MeanAnswer,
                            answer => r.MeanAnswer = answer));
                    }
                    if (p.Choice is { } choice)
                    {
                        builder.AddContent(83, TypeChoiceFields(choice));
                    }
                    if (p.IsNew && p.Draft is { } draft)
                    {
                        // Rows sharing one new course share one draft; only its owner edits it,
                        // and the others show a line naming the owner's file.
                        if (p.IsOwner)
                        {
                            builder.AddContent(84, NewCourseFields(draft));
                        }
                        else
                        {
                            builder.OpenElement(85, "div");
                            builder.AddAttribute(86, "class", "nc-sh");
                            builder.AddMarkupContent(87, "<b>New course</b>");
                            builder.OpenElement(88, "span");
                            builder.AddContent(89, TrainingWords.SharedLine(draft.Name, p.Owner.File.Name));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(90, "label");
                builder.AddAttribute(91, "class", "dfield");
                builder.AddAttribute(92, "data-ask", r.Finished is null ? "1" : null);
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "dlabrow");
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "dlab");
                // A reading marked PartOnly relabels the date as a start rather than a finish.
                builder.AddContent(97, r.Read?.PartOnly == true ? "Started on" : "Finished on");
                builder.CloseElement();
                // The tag only shows while the date still comes from the reading; choosing a date
                // by hand sets DatePicked and hides it.
                if (r.Read is { Read: true } && r.Finished is not null && !r.DatePicked)
                {
                    builder.AddMarkupContent(98, "<span class=\"dtag\">Read from the certificate</span>");
                }
                builder.CloseElement();
                builder.OpenComponent<DsDateField<string>>(99);
                builder.AddComponentParameter(100, "Value", Iso(r.Finished));
                builder.AddComponentParameter(101, "Today", (DateTime?)Today);
                builder.AddComponentParameter(102, "OnChange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        // Whatever Parse yields, including null for an unreadable value, replaces
                        // the date, and DatePicked marks it as the member's own.
                        r.Finished = Parse(e.Value);
                        r.DatePicked = true;
                    }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(103, "span");
                builder.AddAttribute(104, "class", "dfield");
                builder.AddMarkupContent(105, "<span class=\"dlab\">Record</span>");
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "af-m");
                // The Record field repeats the plan's message, the same text a refused row shows
                // on its own.
                builder.AddContent(108, p.Say);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    };


    /// What Save would do with each file, worked out afresh on each call.
    private List<AttachPlan> Plans()
    {
        // Maps each new-course key to the first row in this pass that produced it; it lives only
        // for this call, unlike _drafts.
        var created = new Dictionary<string, AttachRow>();
        var plans = new List<AttachPlan>(_attach.Count);
        foreach (var r in _attach)
        {
            // read is non-null only for a successful reading of something that is a certificate,
            // so failed and non-certificate readings take part in none of the checks below.
            var read = r.Read is { Read: true, NotCertificate: false } s ? s : null;

            // A course the certificate only nearly named, while the picker
            // has not been touched.
            var heldCourse = !r.CoursePicked && read is { CourseId: null, MeanCourseId: { } held }
                ? CourseOf(held)
                : null;

            // What the row ends up knowing about its course: what the member chose,
            // the near match once it has been answered, a new course where the
            // certificate names none and the viewer may add one, or the row's own.
            bool clientlessNew;
            // Example: an untouched row whose reading has CourseId null and MeanCourseId 12 gets
            // heldCourse = course 12; MeanAnswer null leaves courseId null, "course" gives 12, and
            // "new" gives a new course if the viewer may add one.
            int? courseId;
            if (r.CoursePicked)
            {
                // A hand pick wins over everything read; picking "new" leaves courseId null.
                clientlessNew = r.NewPicked;
                courseId = r.NewPicked ? null : r.CourseId;
            }
            else if (heldCourse is not null)
            {
                clientlessNew = r.MeanAnswer == "new" && Viewer.CanAddCourse;
                courseId = r.MeanAnswer == "course" ? heldCourse.Id : null;
            }
            else if (read is { CourseId: null } && Viewer.CanAddCourse)
            {
                // The certificate was read but matched no course, so a viewer who may add courses
                // is taken straight to a new one.
                clientlessNew = true;
                courseId = null;
            }
            else
            {
                // Otherwise the row keeps its own CourseId, which may be null.
                clientlessNew = false;
                courseId = r.CourseId;
            }

            // Rows that read the same new course share one draft, owned by the
            // first of them.
            string? newKey = null;
            AttachRow? owner = null;
            NewCourseDraft? draft = null;
            if (clientlessNew)
            {
                newKey = TrainingWords.NewCourseKey(
                    r.Read?.TitleAsPrinted, r.Read?.TitleIsCode == true, r.File.Name);
                // The first row with a key becomes owner and later rows with that key reuse it. A
                // draft is built from the owner's reading only when _drafts has none for the key,
                // so an existing draft and its edits are kept.
                if (!created.TryGetValue(newKey, out owner)) created[newKey] = owner = r;
                if (!_drafts.TryGetValue(newKey, out draft))
                    _drafts[newKey] = draft = NewCourseDraft.From(owner.Read);
            }

            var course = CourseOf(courseId);
            var training = course;
            TypeChoice? supplying = null;
            // An existing course with no type gets one TypeChoice per course id, shared by every
            // row on that course and kept in _typeChoices between calls.
            if (!clientlessNew && course is { Type: null } && Viewer.CanAddCourse)
            {
                if (!_typeChoices.TryGetValue(course.Id, out supplying))
                    _typeChoices[course.Id] = supplying = new TypeChoice();
                // A chosen type with a non-zero value applies at once; one equal to zero also
                // needs a level accepted by TrainingRules.IsLevel before training is rebuilt with
                // it.
                if (supplying.Type is { } cooked
                    && (cooked != 0 || TrainingRules.IsLevel(supplying.Level)))
                {
                    training = WithType(course, cooked, supplying.Level);
                }
            }

            // A near match still waiting for its answer.
            var meanHit = heldCourse is not null && r.MeanAnswer is null;
            // misread marks a certificate whose course was not settled by any route above, not
            // new, not a pending near match, and not only a code.
            var misread = read is not null && !r.CoursePicked && courseId is null
                && !clientlessNew && !meanHit && !read.TitleIsCode;
            // Standing needs a course id, so new courses skip it.
            var standing = clientlessNew ? null : Standing(r.UserId, courseId, r.Finished);
            // existing summarises every record held by the row's person, not only those for this
            // course.
            var existing = r.UserId is { } who
                ? TrainingWords.HeldLevel(Records.Where(x => x.UserId == who))
                : null;

            var state = TrainingWords.Attach(
                r.UserId,
                clientlessNew ? null : training,
                standing,
                r.Finished,
                new TrainingWords.AttachRead(
                    r.Read?.NotCertificate == true,
                    misread,
                    r.Read?.PartOnly == true && !r.CoursePicked,
                    meanHit,
                    clientlessNew,
                    draft?.Missing,
                    Viewer.CanAddCourse),
                existing);

            // A local function so the message can draw on draft, owner and supplying. A new course
            // names the owner's file unless this row is the owner; a certificate type still
            // missing its level asks for the level; all other states take AttachLine, with a new
            // course passing its draft's level only when the draft is a certificate.
            string saying() => state switch
            {
                TrainingWords.AttachState.NewCourseToSort =>
                    TrainingWords.NewCourseLine(
                        draft!.Missing, owner == r ? null : owner!.File.Name),
                TrainingWords.AttachState.TypeToChoose when
                    supplying is { Type: TrainingType.Certificate } =>
                    TrainingWords.NewCourseLine("level", null),
                _ => TrainingWords.AttachLine(
                    state, standing, course?.Name, existing,
                    clientlessNew
                        ? (draft!.Type == TrainingType.Certificate ? draft.Level : null)
                        : training?.Level,
                    r.Finished, r.Read?.NotCertificateWhat),
            };
            var say = saying();

            // A course kept per client asks which client the record is for,
            // unless the row is refused or still waiting on another answer.
            var asksClient = (clientlessNew
                    ? draft is not null && Courses.Any(c => c.IsActive && c.WithClient
                        && TrainingRules.SameCourse(c.Name, c.Provider, draft.Name, draft.Provider))
                    : course is { WithClient: true } && standing is null)
                && r.UserId is not null
                && !TrainingWords.AttachRefused(state)
                && state is not (TrainingWords.AttachState.WhoseIsIt
                    or TrainingWords.AttachState.WhichTraining
                    or TrainingWords.AttachState.AlreadyOnFile
                    or TrainingWords.AttachState.DidYouMean
                    or TrainingWords.AttachState.TypeToChoose);

            plans.Add(new AttachPlan(
                r, courseId, training, heldCourse,
                clientlessNew, newKey, owner, draft, supplying,
                state, say, asksClient));
        }
        return plans;
    }

    /// The picker on a file's own row: a course from the list, or "new" for
    /// a course of its own. It never sets a client.
    private void PickRowCourse(AttachRow r, object? value)
    {
        // A null value becomes "", which sets CoursePicked but leaves NewPicked false and CourseId
        // null, so Plans treats the row as picked with no course.
        var v = value?.ToString() ?? "";
        r.CoursePicked = true;
        r.NewPicked = v == "new";
        // "new" does not parse as a number, so a new-course pick always clears CourseId.
        r.CourseId = int.TryParse(v, out var id) ? id : null;
    }

    private static string CourseNoMatchAll(string typed)
        => "No course matches “" + typed + "”";

    /// Says where the course on a file's row came from, while the member has
    /// not picked one: read from the certificate, not recognised, or a new
    /// course. A near match needs no word of its own.
    private static string? CourseTag(AttachPlan p)
    {
        // No tag once the member has picked, or when there was no successful reading to credit.
        if (p.Row.CoursePicked || p.Row.Read is not { Read: true } read)
        {
            return null;
        }

        if (p.IsNew)
        {
            // A new course reached from a reading is either a bare code or a name missing from the
            // list.
            return read.TitleIsCode
                ? "Only a code was read"
                : "Not on the course list";
        }

        if (p.Mean is not null)
        {
            // The near-match question is shown in the row, so the tag stays empty.
            return null;
        }

        return read.CourseId is null
            ? "Not recognised"
            : "Read from the certificate";
    }

    /// What the reading was able to take from a certificate, beside its
    /// name, so a choice can be made without opening the file. Only where
    /// reading succeeded: a file that is not one says so in the row itself.
    private string ReadLine(AttachRow r)
    {
        // A failed reading or a non-certificate explains itself elsewhere in the row.
        if (r.Read is null or { Read: false } or { NotCertificate: true })
        {
            return "";
        }

        // The printed name when it says something the course's name does not.
        var course = CourseOf(r.CourseId);
        // Parts are joined with " · " after dropping null and blank ones. Example: title "first
        // aid" with course "First Aid" is dropped, as the names match ignoring case, leaving
        // issuer, the prefixed numbers and the dates.
        return string.Join(" · ", new[]
        {
            r.Read.TitleAsPrinted is { } title
                && !string.Equals(title, course?.Name, StringComparison.OrdinalIgnoreCase)
                ? title : null,
            r.Read.Issuer,
            r.Read.Nzqf is { } nzqf ? "NZQF " + nzqf : null,
            r.Read.Nsn is { } nsn ? "NSN " + nsn : null,
            r.Read.Number,
            r.Read.CompletedOn is { } done ? "Completed " + TrainingWords.Day(done) : null,
            r.Read.IssuedOn is { } issued ? "Issued " + TrainingWords.Day(issued) : null,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// Says where the person on a file's row came from, unless the person
    /// was picked by hand.
    private string? PersonTag(AttachRow r)
    {
        // A hand pick needs no note of where the person came from.
        if (r.PersonPicked)
        {
            return null;
        }

        if (r.Read is { Read: true } read)
        {
            if (r.UserId is { } who)
            {
                // known is null when the person is not in People, so a printed name then gives
                // "Read as" with that name.
                var known = People.FirstOrDefault(p => p.UserId == who)?.Name;
                return read.NameAsPrinted is null ||
                       string.Equals(read.NameAsPrinted, known, StringComparison.OrdinalIgnoreCase)
                    ? "Read from the certificate"
                    : "Read as " + read.NameAsPrinted;
            }

            // The reading matched no single person; TwoPeople says it found more than one
            // candidate.
            if (read.TwoPeople)
            {
                return "Two possible people";
            }

            return read.NameAsPrinted is not null ? "Nobody by that name" : "No name read";
        }

        // Without a successful reading, the only source left to credit is the file name, and only
        // when it produced a person.
        return r.FromFileName && r.UserId is not null ? "From the file name" : null;
    }

    /// The rows Save would act on: a person, a course, and a date that is not
    /// in the future.
    private List<AttachPlan> ReadyRows() => ReadyRows(Plans());

    /// <summary>
    /// A row acts only when it has finished reading, has a person, has a course id or a new course,
    /// has a date no later than Today (Today itself allowed), and its plan reports Ready. Clash
    /// sends its plans through this same filter before grouping by person and ClashKey and flagging
    /// any group of two or more.
    /// </summary>
    private static List<AttachPlan> ReadyRows(IEnumerable<AttachPlan> plans)
        => plans.Where(p => !p.Row.Reading && p.Row.UserId is not null
                            && (p.IsNew || p.CourseId is not null)
                            && p.Row.Finished is { } d && d <= Today && p.Ready)
            .ToList();

    /// Whether two acting rows would record the same training for the same
    /// person twice.
    private static bool Clash(IEnumerable<AttachPlan> plans)
        => ReadyRows(plans).GroupBy(p => (p.Row.UserId, p.ClashKey))
            .Any(g => g.Count() > 1);
}
