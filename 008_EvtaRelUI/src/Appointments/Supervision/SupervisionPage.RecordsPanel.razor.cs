/*
 * Builds the records panel of the supervision page as a render fragment. It draws a header that
 * names the lens and its scope, then one card per record in the loaded view: journals first, the
 * staff member's own record last. Page fields drive what is drawn: _sel is 0 for all clients or a
 * chosen person's id, _records holds the loaded lens, _openRecord names the one expanded card,
 * _jform holds a journal being returned or edited, and _busy marks work in flight. Buttons either
 * set those fields or call the page's async handlers. Each callback is created with this component
 * as receiver, so Blazor re-renders after it and this fragment is rebuilt from the new state. A
 * lens that has not loaded, or that loaded for another kind, shows Loading instead of stale cards.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>The body of the records panel for the lens the user opened: journals, notes,
    /// goals, routines, shifts, the last supervisions and the staff member's own record.</summary>
    private RenderFragment RecordsPanel(ApptSupervisionPageDto p, string kind) => builder =>
    {
        // With _sel at 0 the scope reads as every client of the staff member, e.g. "All {First}'s
        // clients". Otherwise the selected id is looked up in p.People, and an id not found there
        // leaves the label empty rather than throwing.
        var who = _sel == 0
            ? $"All {p.Staff.First}'s clients"
            : p.People.FirstOrDefault(n => n.Id == _sel)?.Name ?? "";
        // The heading is the label paired with kind in SupervisionView.Kinds(true). When no
        // matching entry supplies a label, the panel falls back to the title Records.
        var head = SupervisionView.Kinds(true).FirstOrDefault(k => k.Item1 == kind).Item2 ?? "Records";
        // Sequence numbers are fixed per source position, as Blazor's diffing needs. Inside the
        // loops below, every iteration reuses the same numbers, so cards are matched by position
        // in the list.
        builder.OpenElement(1091, "section");
        builder.AddAttribute(1092, "class", "sv-pnl sv-ref");
        // The accessible name joins the heading and the scope with a colon, so the lens and whose
        // records it shows are read out together.
        builder.AddAttribute(1093, "aria-label", $"{head}: {who}");

        builder.OpenElement(1094, "div");
        builder.AddAttribute(1095, "class", "sv-pnlh");
        {
            builder.OpenElement(1096, "div");
            builder.AddAttribute(1097, "class", "sv-whoh");
            builder.OpenElement(1098, "span");
            builder.OpenElement(1099, "b");
            builder.AddAttribute(1100, "class", "sv-h2");
            builder.AddContent(1101, head);
            builder.CloseElement();
            builder.OpenElement(1102, "span");
            builder.AddAttribute(1103, "class", "sv-k");
            // The subtitle repeats the scope and adds the RecordsLine summary for this kind,
            // joined by a middle dot.
            builder.AddContent(1104, $"{who} · {RecordsLine(p, kind)}");
            builder.CloseElement();
            builder.CloseElement();

            // The All clients shortcut appears only while one person is selected. At _sel 0 the
            // panel already spans every client.
            if (_sel != 0)
            {
                builder.OpenElement(1105, "button");
                builder.AddAttribute(1106, "type", "button");
                builder.AddAttribute(1107, "class", "sv-btn sv-mini");
                builder.AddAttribute(1108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AllClientsAsync));
                builder.AddContent(1109, "All clients");
                builder.CloseElement();
            }

            builder.OpenElement(1110, "button");
            builder.AddAttribute(1111, "type", "button");
            builder.AddAttribute(1112, "class", "sv-ib");
            builder.AddAttribute(1113, "aria-label", "Close the records");
            // CloseRecords handles dismissal. The header div is closed just below, before the list
            // begins.
            builder.AddAttribute(1114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseRecords));
            builder.AddMarkupContent(1115, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(1116, "\r\n            ");
        builder.OpenElement(1117, "div");
        builder.AddAttribute(1118, "class", "sv-list");

        // Taken into a local so the checks and all the loops below read one and the same view.
        var view = _records;
        // A null view means nothing has loaded yet. A view whose Kind differs from the lens asked
        // for belongs to another lens, and its cards would sit under the wrong heading. Both cases
        // show Loading.
        if (view is null || view.Kind != kind)
        {
            builder.AddMarkupContent(1119, "<div class=\"sv-rc\"><p class=\"sv-p\" data-none=\"1\">Loading…</p></div>");
        }
        else if (view.Hidden is { } hidden)
        {
            // A record we refuse to show is one line, not a list with nothing in it.
            builder.OpenElement(1120, "div");
            builder.AddAttribute(1121, "class", "sv-rc");
            builder.OpenElement(1122, "p");
            builder.AddAttribute(1123, "class", "sv-p");
            builder.AddAttribute(1124, "data-none", "1");
            builder.AddContent(1125, hidden);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Journals come first. Each card's key is "j" plus the id, e.g. j42. The prefix keeps
            // journal, note and visit ids apart, because the single field _openRecord holds the
            // one expanded card for the whole panel.
            foreach (var j in view.Journals)
            {
                var jk = $"j{j.Id}";
                var open = _openRecord == jk;
                // The form belongs to this entry only when _jform names its id. Every other
                // journal renders without one, so at most one form shows at a time.
                var form = _jform is { } f && f.Id == j.Id ? f : null;
                builder.OpenElement(1126, "article");
                builder.AddAttribute(1127, "class", "sv-rc");
                // A waiting entry gets data-w="warn" for styling; any other entry gets an empty
                // value.
                builder.AddAttribute(1128, "data-w", j.Waiting ? "warn" : "");

                builder.OpenElement(1129, "button");
                builder.AddAttribute(1130, "type", "button");
                builder.AddAttribute(1131, "class", "sv-rib");
                builder.AddAttribute(1132, "aria-expanded", Str(open));
                // The lambda uses open as it was at render time. Clicking the open card clears
                // _openRecord. Clicking a closed card makes it the open one, which collapses
                // whichever card was open before.
                builder.AddAttribute(1133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => _openRecord = open ? null : jk));
                builder.OpenElement(1134, "span");
                builder.AddAttribute(1135, "class", "sv-rit");
                {
                    builder.OpenElement(1136, "span");
                    builder.AddAttribute(1137, "class", "sv-v");
                    builder.AddContent(1138, j.Head);
                    builder.CloseElement();
                    builder.OpenComponent<DsChip>(1139);
                    builder.AddComponentParameter(1140, "Label", j.Status);
                    // Waiting is tested before approved, so an entry that is both gets warn. An
                    // entry that is neither gets neutral.
                    builder.AddComponentParameter(1141, "Tone",
                        j.Waiting ? "warn" : j.Approved ? "good" : "neutral");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.AddMarkupContent(1142, "\r\n                                ");
                builder.OpenElement(1143, "span");
                builder.AddAttribute(1144, "class", "sv-k");
                // The "d MMM" format gives the day without a leading zero and the abbreviated
                // month, then the entry type follows. The client's first name is added only when
                // the panel spans all clients or _sel equals the staff member's own id, because
                // with one client selected the header already names them.
                builder.AddContent(1145, $"{j.Date.ToString("d MMM", RosterView.En)} · {j.EntryType}"
                    + (_sel == 0 || _sel == p.Staff.Id ? $" · {j.ClientFirst}" : ""));
                builder.CloseElement();
                builder.AddMarkupContent(1146, "\r\n                                ");
                builder.OpenElement(1147, "span");
                builder.AddAttribute(1148, "class", "sv-rip");
                // The full text is always in the markup. data-open only tells the styles whether
                // the card is expanded.
                builder.AddAttribute(1149, "data-open", open ? "1" : "0");
                builder.AddContent(1150, j.Text);
                builder.CloseElement();
                builder.CloseElement();

                // The mark line is drawn only when the entry carries one.
                if (j.Mark is { } mark)
                {
                    builder.OpenElement(1151, "span");
                    builder.AddAttribute(1152, "class", "sv-k");
                    builder.AddContent(1153, mark);
                    builder.CloseElement();
                }

                // Photos only when there are some, and the pin only where it is offered.
                if (j.PhotoIds.Count > 0 || view.CanPin)
                {
                    // The footer exists when the entry has photos or the view allows pinning, so a
                    // journal with neither gets no empty footer.
                    builder.OpenElement(1154, "div");
                    builder.AddAttribute(1155, "class", "sv-rfoot");
                    builder.OpenComponent<JournalPhotos>(1156);
                    builder.AddComponentParameter(1157, "PhotoIds", j.PhotoIds);
                    // Strip receives the card's open state. About gives the photos their context,
                    // e.g. "{client}'s journal entry by {staff}, 5 Mar".
                    builder.AddComponentParameter(1158, "Strip", open);
                    builder.AddComponentParameter(1159, "About",
                        $"{j.ClientFirst}'s journal entry by {p.Staff.First}, {j.Date.ToString("d MMM", RosterView.En)}");
                    builder.CloseComponent();
                    if (view.CanPin)
                    {
                        builder.OpenElement(1160, "button");
                        builder.AddAttribute(1161, "type", "button");
                        builder.AddAttribute(1162, "class", "jr-pin");
                        builder.AddAttribute(1163, "data-on", j.Pinned ? "1" : "0");
                        builder.AddAttribute(1164, "aria-pressed", Str(j.Pinned));
                        builder.AddAttribute(1165, "title", CaseloadFeedWords.PinTitle(j.Pinned, j.ClientFirst));
                        // While _busy is true Blazor renders the disabled attribute and the button
                        // takes no clicks. When it is false the attribute is dropped.
                        builder.AddAttribute(1166, "disabled", _busy);
                        builder.AddAttribute(1167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => PinJournalAsync(j)));
                        builder.AddContent(1168, j.Pinned ? "Pinned" : "Pin");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // Approve, Return and Edit are offered when the entry can be acted on and no form
                // is open for it. Opening a form replaces this bar with the form below.
                if (j.CanAct && form is null)
                {
                    builder.OpenElement(1169, "div");
                    builder.AddAttribute(1170, "class", "sv-bar");
                    {
                        builder.OpenElement(1171, "button");
                        builder.AddAttribute(1172, "type", "button");
                        builder.AddAttribute(1173, "class", "sv-btn");
                        // Approve calls JournalAsync straight away, and it is the one button of
                        // the three that reflects _busy.
                        builder.AddAttribute(1174, "aria-disabled", Off(_busy));
                        builder.AddAttribute(1175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => JournalAsync(j.Id, JournalAct.Approve)));
                        builder.AddContent(1176, "Approve");
                        builder.CloseElement();

                        builder.AddMarkupContent(1177, "\r\n                                    ");
                        builder.OpenElement(1178, "button");
                        builder.AddAttribute(1179, "type", "button");
                        builder.AddAttribute(1180, "class", "sv-btn");
                        builder.AddAttribute(1181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Return starts with empty text, because the reason has to be typed.
                            // It also sets _openRecord, so the form appears under an expanded
                            // entry.
                            _jform = new JForm(j.Id, true, string.Empty);
                            _openRecord = jk;
                        }));
                        builder.AddMarkupContent(1182, "Return…");
                        builder.CloseElement();

                        builder.AddMarkupContent(1183, "\r\n                                    ");
                        builder.OpenElement(1184, "button");
                        builder.AddAttribute(1185, "type", "button");
                        builder.AddAttribute(1186, "class", "sv-btn");
                        builder.AddAttribute(1187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Edit starts from the entry's current text, so the supervisor changes
                            // it rather than retyping it. The card is opened as well.
                            _jform = new JForm(j.Id, false, j.Text);
                            _openRecord = jk;
                        }));
                        builder.AddContent(1188, "Edit");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else if (j.Waiting && !p.Live)
                {
                    // Closed: the line stays, but nothing acts on it.
                    builder.OpenElement(1189, "span");
                    builder.AddAttribute(1190, "class", "sv-k");
                    // Reached only when no action bar was drawn. The wording comes from
                    // JournalsLockedLine, given the page data.
                    builder.AddContent(1191, JournalsLockedLine(p));
                    builder.CloseElement();
                }

                // The form renders for the entry named by _jform. Its Return flag chooses between
                // sending the entry back with a reason and editing it in place.
                if (form is { } fm)
                {
                    builder.OpenElement(1192, "div");
                    builder.AddAttribute(1193, "class", "sv-jform");
                    builder.AddAttribute(1194, "role", "group");
                    // The group's aria-label and the visible heading share one wording, so both
                    // describe the same purpose.
                    builder.AddAttribute(1195, "aria-label", fm.Return ? $"Return it to {p.Staff.First}" : $"Edit {p.Staff.First}'s journal");
                    {
                        builder.OpenElement(1196, "span");
                        builder.AddAttribute(1197, "class", "sv-sh");
                        {
                            builder.OpenElement(1198, "b");
                            builder.AddAttribute(1199, "class", "sv-v");
                            builder.AddContent(1200, fm.Return ? $"Return it to {p.Staff.First}" : $"Edit {p.Staff.First}'s journal");
                            builder.CloseElement();
                            builder.OpenElement(1201, "span");
                            builder.AddAttribute(1202, "class", "sv-k");
                            builder.AddContent(1203, fm.Return
                                ? $"It goes back to {p.Staff.First}'s To do list with what to change."
                                : $"With {p.Staff.First} here. Its history says it was edited in this supervision.");
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        if (fm.Return)
                        {
                            builder.OpenElement(1204, "input");
                            builder.AddAttribute(1205, "class", "sv-inp");
                            // The input is controlled. Its value comes from fm.Text, and each
                            // keystroke replaces _jform with a copy of fm holding the new text. A
                            // null event value becomes empty text.
                            builder.AddAttribute(1206, "value", fm.Text);
                            builder.AddAttribute(1207, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => _jform = fm with { Text = e.Value as string ?? string.Empty }));
                            builder.AddAttribute(1208, "placeholder", $"What {p.Staff.First} should change");
                            builder.AddAttribute(1209, "aria-label", "Why it goes back");
                            builder.CloseElement();
                        }
                        else
                        {
                            // Editing uses a textarea with spellcheck and New Zealand English as
                            // its language. The DsGrammar component below is given the same text.
                            builder.OpenElement(1210, "textarea");
                            builder.AddAttribute(1211, "class", "sv-inp");
                            builder.AddAttribute(1212, "value", fm.Text);
                            builder.AddAttribute(1213, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => _jform = fm with { Text = e.Value as string ?? string.Empty }));
                            builder.AddAttribute(1214, "aria-label", "Journal entry");
                            builder.AddAttribute(1215, "spellcheck", "true");
                            builder.AddAttribute(1216, "lang", "en-NZ");
                            builder.CloseElement();
                            builder.AddMarkupContent(1217, "\r\n                                        ");
                            builder.OpenComponent<DsGrammar>(1218);
                            builder.AddComponentParameter(1219, "Value", fm.Text);
                            builder.AddComponentParameter(1220, "Label", "Journal entry");
                            builder.CloseComponent();
                        }

                        builder.OpenElement(1221, "div");
                        builder.AddAttribute(1222, "class", "sv-bar");
                        builder.OpenElement(1223, "button");
                        builder.AddAttribute(1224, "type", "button");
                        builder.AddAttribute(1225, "class", "sv-btn");
                        // Cancel only drops the form. _openRecord is left alone, so the card stays
                        // expanded.
                        builder.AddAttribute(1226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _jform = null));
                        builder.AddContent(1227, "Cancel");
                        builder.CloseElement();
                        if (fm.Return)
                        {
                            builder.OpenElement(1228, "button");
                            builder.AddAttribute(1229, "type", "button");
                            builder.AddAttribute(1230, "class", "sv-btn");
                            builder.AddAttribute(1231, "data-t", "fill");
                            // Return is marked disabled while the reason is empty or only
                            // whitespace, or while _busy. A reason of three spaces therefore still
                            // counts as empty.
                            builder.AddAttribute(1232, "aria-disabled", Off(string.IsNullOrWhiteSpace(fm.Text) || _busy));
                            builder.AddAttribute(1233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => JournalAsync(j.Id, JournalAct.Return)));
                            builder.AddContent(1234, $"Return to {p.Staff.First}");
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(1235, "button");
                            builder.AddAttribute(1236, "type", "button");
                            builder.AddAttribute(1237, "class", "sv-btn");
                            builder.AddAttribute(1238, "aria-disabled", Off(_busy));
                            builder.AddAttribute(1239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => JournalAsync(j.Id, JournalAct.Save)));
                            builder.AddContent(1240, "Save");
                            builder.CloseElement();

                            builder.AddMarkupContent(1241, "\r\n                                            ");
                            builder.OpenElement(1242, "button");
                            builder.AddAttribute(1243, "type", "button");
                            builder.AddAttribute(1244, "class", "sv-btn");
                            builder.AddAttribute(1245, "data-t", "fill");
                            builder.AddAttribute(1246, "aria-disabled", Off(_busy));
                            builder.AddAttribute(1247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => JournalAsync(j.Id, JournalAct.SaveApprove)));
                            builder.AddContent(1248, "Save and approve");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // A note stays beside the record it is about, or the writing and the account
                // grow apart.
                if (open && p.CanCompose && form is null)
                {
                    // Offered only on an expanded card, only when the page allows writing, and not
                    // while a form is open for the entry.
                    builder.OpenElement(1249, "button");
                    builder.AddAttribute(1250, "type", "button");
                    builder.AddAttribute(1251, "class", "sv-add");
                    builder.AddAttribute(1252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => NoteThisJournal(j)));
                    builder.AddContent(1253, "Write a note about this");
                    builder.CloseElement();
                }

                // Closes this journal's article. The next iteration opens a fresh one with the
                // same sequence numbers.
                builder.CloseElement();
            }

            // Notes use the same open and close toggle with an "n" prefix, e.g. n42. A note and a
            // journal that share an id therefore never open together.
            foreach (var r in view.Notes)
            {
                var nk = $"n{r.Id}";
                var open = _openRecord == nk;
                builder.OpenElement(1254, "article");
                builder.AddAttribute(1255, "class", "sv-rc");
                builder.OpenElement(1256, "button");
                builder.AddAttribute(1257, "type", "button");
                builder.AddAttribute(1258, "class", "sv-rib");
                builder.AddAttribute(1259, "aria-expanded", Str(open));
                builder.AddAttribute(1260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => _openRecord = open ? null : nk));
                builder.OpenElement(1261, "span");
                builder.AddAttribute(1262, "class", "sv-rit");
                {
                    builder.OpenElement(1263, "span");
                    builder.AddAttribute(1264, "class", "sv-v");
                    builder.AddContent(1265, r.Title);
                    builder.CloseElement();
                    // The tier chip is drawn only when the note has a tier. Its title spells out
                    // who can read the note.
                    if (r.Tier is { } t)
                    {
                        builder.OpenComponent<DsChip>(1266);
                        builder.AddComponentParameter(1267, "Label", t);
                        builder.AddComponentParameter(1268, "Title", $"Who can read it: {t}");
                        builder.CloseComponent();
                    }
                }
                builder.CloseElement();
                builder.AddMarkupContent(1269, "\r\n                                ");
                builder.OpenElement(1270, "span");
                builder.AddAttribute(1271, "class", "sv-k");
                // A note's line has no entry type, only the date and, under the same rule as
                // journals, the client's first name.
                builder.AddContent(1272, $"{r.Date.ToString("d MMM", RosterView.En)}"
                    + (_sel == 0 || _sel == p.Staff.Id ? $" · {r.ClientFirst}" : ""));
                builder.CloseElement();
                builder.AddMarkupContent(1273, "\r\n                                ");
                builder.OpenElement(1274, "span");
                builder.AddAttribute(1275, "class", "sv-rip");
                builder.AddAttribute(1276, "data-open", open ? "1" : "0");
                builder.AddContent(1277, r.Body);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Goals have no toggle: every line of a goal is shown at once.
            foreach (var g in view.Goals)
            {
                builder.OpenElement(1278, "article");
                builder.AddAttribute(1279, "class", "sv-rc");
                builder.OpenElement(1280, "span");
                builder.AddAttribute(1281, "class", "sv-v");
                builder.AddContent(1282, g.Goal);
                builder.CloseElement();
                builder.AddMarkupContent(1283, "\r\n                            ");
                builder.OpenElement(1284, "span");
                builder.AddAttribute(1285, "class", "sv-k");
                // The line reads domain, then the last journal date, or No journal yet when
                // LastJournal is null, then the client under the journal rule. For example:
                // "{domain} · Last journal 5 Mar".
                builder.AddContent(1286, $"{g.Domain} · " + (g.LastJournal is { } d
                    ? $"Last journal {d.ToString("d MMM", RosterView.En)}" : "No journal yet")
                    + (_sel == 0 || _sel == p.Staff.Id ? $" · {g.ClientFirst}" : ""));
                builder.CloseElement();
                // Each event, not a summary: which way the need moved, for which horizon.
                foreach (var l in g.Ladders)
                {
                    builder.OpenElement(1287, "span");
                    builder.AddAttribute(1288, "class", "sv-k");
                    // One line per ladder entry, each worded by SupervisionView.LadderLine.
                    builder.AddContent(1289, SupervisionView.LadderLine(l));
                    builder.CloseElement();
                }
                // Only when there is a figure: a goal with no scale is recorded against none.
                if (SupervisionView.GoalProgressLine(g) is { Length: > 0 } gp)
                {
                    // The pattern fails on null as well as on an empty string, so neither one adds
                    // a line.
                    builder.OpenElement(1290, "span");
                    builder.AddAttribute(1291, "class", "sv-k");
                    builder.AddContent(1292, gp);
                    builder.CloseElement();
                }
                if (g.FrequencyWords is { } fw)
                {
                    builder.OpenElement(1293, "span");
                    builder.AddAttribute(1294, "class", "sv-k");
                    // Warn only when OnTarget is exactly false. A null OnTarget gets no tone.
                    builder.AddAttribute(1295, "data-tone", g.OnTarget == false ? "warn" : "");
                    builder.AddContent(1296, fw);
                    builder.CloseElement();
                }
                if (g.NextStep is { } ns)
                {
                    builder.OpenElement(1297, "span");
                    builder.AddAttribute(1298, "class", "sv-k");
                    // The fixed label and the step text are added as two separate content frames.
                    builder.AddContent(1299, "Next step: ");
                    builder.AddContent(1300, ns);
                    builder.CloseElement();
                }
                // On the goal, because the goal is what the note is about.
                if (p.CanCompose)
                {
                    // Unlike the journal button, the goal's note button does not wait for an open
                    // card, since goals never collapse.
                    builder.OpenElement(1301, "button");
                    builder.AddAttribute(1302, "type", "button");
                    builder.AddAttribute(1303, "class", "sv-add");
                    builder.AddAttribute(1304, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => NoteThisGoal(g)));
                    builder.AddContent(1305, "Write a note about this");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Routines: the card is flagged warn when anything was missed. With nothing missed,
            // data-w is null, and Blazor leaves a null attribute out rather than rendering it
            // empty.
            foreach (var by in view.Routines)
            {
                builder.OpenElement(1306, "article");
                builder.AddAttribute(1307, "class", "sv-rc");
                builder.AddAttribute(1308, "data-w", by.Missed.Count > 0 ? "warn" : null);
                builder.OpenElement(1309, "span");
                builder.AddAttribute(1310, "class", "sv-rit");
                builder.OpenElement(1311, "span");
                builder.AddAttribute(1312, "class", "sv-v");
                builder.AddContent(1313, by.Task);
                builder.CloseElement();
                if (by.Missed.Count > 0)
                {
                    builder.OpenComponent<DsChip>(1314);
                    // One miss reads "Missed once"; three read "Missed 3 times".
                    builder.AddComponentParameter(1315, "Label", by.Missed.Count == 1 ? "Missed once" : $"Missed {by.Missed.Count} times");
                    builder.AddComponentParameter(1316, "Tone", "warn");
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(1317, "\r\n                            ");
                builder.OpenElement(1318, "span");
                builder.AddAttribute(1319, "class", "sv-k");
                builder.AddContent(1320, $"{by.When} · {by.Days}"
                    + (_sel == 0 || _sel == p.Staff.Id ? $" · {by.ClientFirst}" : ""));
                builder.CloseElement();
                // Each missed occurrence is listed on its own line under the time and days.
                foreach (var m in by.Missed)
                {
                    builder.OpenElement(1321, "span");
                    builder.AddAttribute(1322, "class", "sv-k");
                    builder.AddContent(1323, m);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Shifts use the open and close toggle too, keyed "v" plus the visit's Key.
            foreach (var v in view.Visits)
            {
                var vk = $"v{v.Key}";
                var open = _openRecord == vk;
                // VisitStatus yields the chip label and a tone. The tone drives the card's data-w
                // directly and, through ChipTone, the chip's tone.
                var (state, tone) = SupervisionView.VisitStatus(v);
                builder.OpenElement(1324, "article");
                builder.AddAttribute(1325, "class", "sv-rc");
                builder.AddAttribute(1326, "data-w", tone);
                // The accessible name gives the shift's day and, under the usual client rule, the
                // client's name, e.g. "Shift {day}, {client}".
                builder.AddAttribute(1327, "aria-label", $"Shift {SupervisionView.Day(v.Start)}"
                    + (_sel == 0 || _sel == p.Staff.Id ? $", {v.ClientName}" : ""));

                builder.OpenElement(1328, "button");
                builder.AddAttribute(1329, "type", "button");
                builder.AddAttribute(1330, "class", "sv-rib");
                builder.AddAttribute(1331, "aria-expanded", Str(open));
                builder.AddAttribute(1332, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => _openRecord = open ? null : vk));
                builder.OpenElement(1333, "span");
                builder.AddAttribute(1334, "class", "sv-rit");
                {
                    builder.OpenElement(1335, "span");
                    builder.AddAttribute(1336, "class", "sv-v");
                    builder.AddContent(1337, SupervisionView.Day(v.Start));
                    builder.CloseElement();
                    builder.OpenComponent<DsChip>(1338);
                    builder.AddComponentParameter(1339, "Label", state);
                    builder.AddComponentParameter(1340, "Tone", ChipTone(tone));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                // The client's name sits inside the toggle button only where the header does not
                // already name them.
                if (_sel == 0 || _sel == p.Staff.Id)
                {
                    builder.OpenElement(1341, "span");
                    builder.AddAttribute(1342, "class", "sv-k");
                    builder.AddContent(1343, v.ClientName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(1344, "\r\n                            ");

                // The offered slot against what was done, each row with its own tone.
                builder.OpenElement(1345, "div");
                builder.AddAttribute(1346, "class", "sv-vg");
                // VisitRows gives label and value pairs, laid out as a grid of spans. Each value
                // carries its own data-tone.
                foreach (var c in SupervisionView.VisitRows(v))
                {
                    builder.OpenElement(1347, "span");
                    builder.AddAttribute(1348, "class", "sv-k");
                    builder.AddContent(1349, c.K);
                    builder.CloseElement();
                    builder.OpenElement(1350, "span");
                    builder.AddAttribute(1351, "class", "sv-vv");
                    builder.AddAttribute(1352, "data-tone", c.Tone);
                    builder.AddContent(1353, c.V);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Only on open: the further rows of the visit, and the two actions.
                if (open)
                {
                    builder.OpenElement(1354, "div");
                    builder.AddAttribute(1355, "class", "sv-vg");
                    builder.AddAttribute(1356, "data-more", "1");
                    // VisitMore also takes the staff member's first name, for the extra rows shown
                    // only on an open card.
                    foreach (var c in SupervisionView.VisitMore(v, p.Staff.First))
                    {
                        builder.OpenElement(1357, "span");
                        builder.AddAttribute(1358, "class", "sv-k");
                        builder.AddContent(1359, c.K);
                        builder.CloseElement();
                        builder.OpenElement(1360, "span");
                        builder.AddAttribute(1361, "class", "sv-vv");
                        builder.AddAttribute(1362, "data-tone", c.Tone);
                        builder.AddContent(1363, c.V);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.AddMarkupContent(1364, "\r\n                                ");
                    builder.OpenElement(1365, "div");
                    builder.AddAttribute(1366, "class", "sv-vacts");
                    // "Show the journal" needs both a JournalId and JournalShown. The pattern
                    // binds jid, so the callback always gets a non-null id.
                    if (v.JournalId is { } jid && v.JournalShown)
                    {
                        builder.OpenElement(1367, "button");
                        builder.AddAttribute(1368, "type", "button");
                        builder.AddAttribute(1369, "class", "sv-add");
                        builder.AddAttribute(1370, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => ShowJournalAsync(jid)));
                        builder.AddContent(1371, "Show the journal");
                        builder.CloseElement();
                    }
                    if (p.CanCompose)
                    {
                        // The visit's note button, like the journal's, appears only on an open
                        // card, because it sits inside this open-only block.
                        builder.OpenElement(1372, "button");
                        builder.AddAttribute(1373, "type", "button");
                        builder.AddAttribute(1374, "class", "sv-add");
                        builder.AddAttribute(1375, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => NoteThisVisit(v)));
                        builder.AddContent(1376, "Write a note about this");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Past supervisions: one line with the name, the day and an optional title, then the
            // body in small print, then any links line.
            foreach (var g in view.Last)
            {
                builder.OpenElement(1377, "article");
                builder.AddAttribute(1378, "class", "sv-rc");
                builder.OpenElement(1379, "span");
                builder.AddAttribute(1380, "class", "sv-v");
                builder.AddContent(1381, $"{g.AboutName} · {SupervisionView.Day(g.Date)}"
                    + (g.Title is not null ? $" · {g.Title}" : ""));
                builder.CloseElement();
                builder.OpenElement(1382, "p");
                builder.AddAttribute(1383, "class", "sv-p");
                builder.AddAttribute(1384, "data-sm", "1");
                builder.AddContent(1385, g.Body);
                builder.CloseElement();
                // The links line is added only when Links is not null.
                if (g.Links is { } ls)
                {
                    builder.OpenElement(1386, "span");
                    builder.AddAttribute(1387, "class", "sv-k");
                    builder.AddContent(1388, ls);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The staff member's own record: each item's Tone sets the card's data-w and, through
            // ChipTone, the chip. A note about an item goes through NoteThisRecord together with
            // the page data.
            foreach (var s in view.Record)
            {
                builder.OpenElement(1389, "article");
                builder.AddAttribute(1390, "class", "sv-rc");
                builder.AddAttribute(1391, "data-w", s.Tone);
                builder.OpenElement(1392, "span");
                builder.AddAttribute(1393, "class", "sv-rit");
                {
                    builder.OpenElement(1394, "span");
                    builder.AddAttribute(1395, "class", "sv-v");
                    builder.AddContent(1396, s.Name);
                    builder.CloseElement();
                    builder.OpenComponent<DsChip>(1397);
                    builder.AddComponentParameter(1398, "Label", s.State);
                    builder.AddComponentParameter(1399, "Tone", ChipTone(s.Tone));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(1400, "\r\n                            ");
                builder.OpenElement(1401, "span");
                builder.AddAttribute(1402, "class", "sv-k");
                builder.AddContent(1403, s.Sub);
                builder.CloseElement();
                if (p.CanCompose)
                {
                    builder.OpenElement(1404, "button");
                    builder.AddAttribute(1405, "type", "button");
                    builder.AddAttribute(1406, "class", "sv-add");
                    builder.AddAttribute(1407, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => NoteThisRecord(p, s)));
                    builder.AddContent(1408, "Write a note about this");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Checked once after every loop, against the whole view. RecordsEmpty decides whether
            // the view is empty, and EmptyLine words the message from the page, the kind and the
            // view.
            if (RecordsEmpty(view))
            {
                builder.OpenElement(1409, "div");
                builder.AddAttribute(1410, "class", "sv-rc");
                builder.OpenElement(1411, "p");
                builder.AddAttribute(1412, "class", "sv-p");
                builder.AddAttribute(1413, "data-none", "1");
                builder.AddContent(1414, EmptyLine(p, kind, view));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Closes the sv-list div, then the section opened at the top.
        builder.CloseElement();
        builder.CloseElement();
    };
}
