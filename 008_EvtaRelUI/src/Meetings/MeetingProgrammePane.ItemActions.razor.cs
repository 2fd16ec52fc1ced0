/*
 * Carries out what the programme pane's buttons, drops and keys ask for: uploading a picture,
 * importing a PowerPoint, checking and saving the form's item, deleting it, reordering items and
 * questions, and copying questions to and from kept banks. Each action goes through a static
 * MeetingsApi call with the injected client, then raises OnChanged so the parent reloads the
 * meeting, and some then reload the item's questions. Any failure is caught and shown as a message
 * in _problem, _pictureProblem, _importProblem or _bankProblem instead of being thrown. Busy flags
 * are set around the calls and cleared in finally, so a failed call never leaves them set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The programme of a meeting: the items that make up the screens
/// or the slides, shown as a reading order. Adding opens the form below
/// for it, to be picked and filled in. Deleting asks first, and takes the
/// item's questions with it.
/// </summary>
public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Never called directly here; it is handed to each static MeetingsApi helper.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // The saved shape, to know whether to warn before switching away.
    private string _orig = "";

    // Which tab of the form is showing (see the markup).
    private string _tab = "create";

    /// <summary>
    /// Ids of the bank questions ticked for copying in. It is cleared whenever the banks open or a
    /// bank is picked, so ticks never carry over from one bank to the next.
    /// </summary>
    private readonly HashSet<int> _chosen = [];
    private string _guideQ = string.Empty;

    /// <summary>Uploads a picture for the item on the form, up to 5 MB.</summary>
    private async Task PickPictureAsync(ItemForm f, InputFileChangeEventArgs e)
    {
        _pictureProblem = null;
        // The size is checked before anything is read, so an oversized file gets this message
        // rather than an exception from the stream. The limit, 5L * 1024 * 1024, is 5,242,880
        // bytes, and OpenReadStream is given the same limit.
        if (e.File.Size > 5L * 1024 * 1024)
        {
            _pictureProblem = "A picture can be up to 5 MB. Save a smaller copy and add that.";
            return;
        }
        // Cleared in finally whether the upload works or fails.
        _picking = true;
        try
        {
            // The whole file is buffered in memory, because the API call takes a byte array.
            using var buffer = new MemoryStream();
            await using (var stream = e.File.OpenReadStream(5L * 1024 * 1024))
                await stream.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            var made = await MeetingsApi.AddMeetingPictureAsync(Api, Meeting.Id, e.File.Name, bytes);
            // The bytes just uploaded are handed to MeetingStage together with the id and content
            // type the server returned.
            MeetingStage.Remember(Meeting.Id, made.Id, made.ContentType, bytes);
            // Only the form is changed here. The item keeps its old picture until SaveAsync sends
            // this id.
            f.PictureId = made.Id;
        }
        catch (Exception ex) { _pictureProblem = ex.ToUserMessage(); }
        finally { _picking = false; }
    }

    /// <summary>
    /// Brings a PowerPoint in as programme items. Refused if it is
    /// bigger than <see cref="MaxDeckBytes"/>.
    /// </summary>
    private async Task ImportAsync(InputFileChangeEventArgs e)
    {
        // Both are cleared first, so a failed import never shows an earlier import's result.
        _importProblem = null;
        _imported = null;
        // As with pictures, the declared size is checked before reading, against the same
        // MaxDeckBytes limit passed to OpenReadStream.
        if (e.File.Size > MaxDeckBytes)
        {
            _importProblem = "A PowerPoint can be up to 60 MB. Take out any video and bring it in again; a video is added as its own item, from its YouTube link.";
            return;
        }
        _importing = true;
        try
        {
            using var buffer = new MemoryStream();
            await using (var stream = e.File.OpenReadStream(MaxDeckBytes))
                await stream.CopyToAsync(buffer);
            var made = await MeetingsApi.ImportMeetingDeckAsync(
                Api, Meeting.Id, e.File.Name, buffer.ToArray());
            _imported = made;
            // Closes the add form, since the import has already made the items.
            _adding = false;
            // The first imported item opens in preview, with _orig taken from it so it counts as
            // unchanged. A deck that yields no items leaves the form as it was.
            var one = made.Items.FirstOrDefault();
            if (one is not null)
            {
                _justAdded = one.Id;
                _form = Form(one);
                _orig = Key(_form);
                _tab = "preview";
            }
            // Raised only after a successful import, so the parent reloads the items.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _importProblem = ex.ToUserMessage(); }
        finally { _importing = false; }
    }

    /// <summary>Saves the form's item; false when it was not.</summary>
    private async Task<bool> SaveAsync()
    {
        var f = _form;
        // With no form there is nothing to save, and that counts as success.
        if (f is null) return true;
        // _bad names the field to mark ("title" or "body"), and _problem holds the text. Both are
        // cleared so that only this save's finding shows.
        _bad = _problem = null;

        if (string.IsNullOrWhiteSpace(f.Title))
        {
            _bad = "title";
            // The message is built from the kind's word and the title label, both lower-cased.
            _problem = $"Give the {MeetingsCentreRules.ItemKindWord(f.Kind).ToLowerInvariant()} a {TitleLabel(f).ToLowerInvariant()}.";
            return false;
        }

        // BodyOf works out the body from the form. It may be null, and every check below allows
        // for that.
        var body = BodyOf(f);

        // The limit counts characters, not words. _bad is not set, so no single field is marked.
        if (body is not null && body.Length > 2000)
        {
            _problem = "That is more words than a slide holds. Take some out, or split it over two slides.";
            return false;
        }

        // Each of these kinds needs a body that resolves to something real: a YouTube id, a known
        // guide, or a known screen to try.
        if (f.Kind == MeetingItemKind.YouTubeVideo
            && MeetingRules.YouTubeId(body) is null)
        {
            _bad = "body";
            _problem = "Paste a YouTube link (youtube.com/watch or youtu.be).";
            return false;
        }

        if (f.Kind == MeetingItemKind.Guide && Raldalio.Application.Help.HelpGuides.Find(body) is null)
        {
            _bad = "body";
            _problem = "Choose a guide.";
            return false;
        }

        if (f.Kind == MeetingItemKind.Demo && MeetingTryScreens.Find(body) is null)
        {
            _bad = "body";
            _problem = "Choose what to try.";
            return false;
        }

        // The title is trimmed, and notes that are blank or only spaces are sent as null.
        var request = new SaveMeetingItemRequest
        {
            Kind = f.Kind,
            Title = f.Title.Trim(),
            Body = body,
            Notes = string.IsNullOrWhiteSpace(f.Notes) ? null : f.Notes.Trim(),
            Builds = f.Builds && MeetingSlides.CanBuild(f.Layout),
            Layout = f.Layout,
            // Only a slide keeps its own colours, font and marks
            Background = f.Kind == MeetingItemKind.Slide ? f.Background : null,
            Font = f.Kind == MeetingItemKind.Slide ? f.Font : null,
            Pattern = f.Kind == MeetingItemKind.Slide ? f.Pattern : null,
            LargeText = f.LargeText,
            DefaultSeconds = f.DefaultSeconds,
            DefaultPoints = f.DefaultPoints,
            ScoresAfterEach = f.ScoresAfterEach,
            PlannedMinutes = MeetingProperRules.PlannedMinutes(f.PlannedMinutes),
            OwnerUserId = f.Kind == MeetingItemKind.PartnerShow ? f.OwnerUserId : null,
            Callout = CalloutOf(f),
            PictureId = PictureOf(f)
        };

        _busy = true;
        try
        {
            // An Id of 0 marks an item not yet saved, so it is added; any other Id is updated.
            var made = f.Id == 0
                ? await MeetingsApi.AddMeetingItemAsync(Api, Meeting.Id, request)
                : await MeetingsApi.UpdateMeetingItemAsync(Api, Meeting.Id, f.Id, request);
            var wasNew = f.Id == 0;
            if (wasNew) _justAdded = made.Id;
            // The form is rebuilt from the server's copy and _orig is reset from it, so the saved
            // item counts as unchanged.
            _form = Form(made);
            _orig = Key(_form);
            // A new item of a kind that has questions moves straight to the questions tab.
            if (wasNew && MeetingRules.HasQuestions(made.Kind)) _tab = "questions";
            await OnChanged.InvokeAsync();
            // Questions are loaded only after OnChanged, and only for a new item, whose id is now
            // known.
            if (wasNew) await LoadQuestionsAsync();
            return true;
        }
        catch (Exception ex)
        {
            // On failure the form keeps what was typed, so nothing is lost.
            _problem = ex.ToUserMessage();
            return false;
        }
        finally { _busy = false; }
    }

    /// <summary>Deletes the item on the form, taking its questions with it.</summary>
    private async Task DeleteItemAsync()
    {
        // The confirmation closes first, even when nothing gets deleted.
        _deletingItem = false;
        var f = _form;
        // An item that has not been saved has nothing on the server to delete.
        if (f is null || f.Id <= 0) return;

        // The order and the item's place are taken before deleting, because OnChanged reloads the
        // list.
        var all = Ordered;
        var at = all.FindIndex(i => i.Id == f.Id);
        try
        {
            await MeetingsApi.DeleteMeetingItemAsync(Api, Meeting.Id, f.Id);
            _form = null;
            _questions = null;

            // Opens the item just before the deleted one, or the new first item. For A, B, C,
            // deleting B (at 1) leaves A, C and picks index 0, so A. Deleting A (at 0) picks index
            // Math.Max(0, -1) = 0, so B.
            var next = all.Where(i => i.Id != f.Id).ElementAtOrDefault(Math.Max(0, at - 1));
            await OnChanged.InvokeAsync();

            if (next is not null)
            {
                // The item is looked up again in the reloaded Meeting.Items, so the copy opened is
                // fresh. If it has gone, nothing opens.
                var reloaded = Meeting.Items.FirstOrDefault(i => i.Id == next.Id);
                if (reloaded is not null) await OpenAsync(reloaded);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Put the item being dragged down on to this one — into this one's
    /// place, and the others along — which is all a reordering is.
    /// </summary>
    private async Task DropAsync(int onto)
    {
        // The drag state is cleared first, so the hover marks go even when nothing moves.
        var from = _dragging; _dragging = null; _dropTarget = null;
        // Nothing moves when the drop lands on the dragged item itself, when no drag is under way,
        // or when Ended is true.
        if (from is null || from == onto || Ended) return;

        var ids = Ordered.Select(i => i.Id).ToList();
        // onto's own place — taken before the dragged item is pulled out.
        var at = ids.IndexOf(onto);
        ids.Remove(from.Value);
        // For ids 1, 2, 3, 4, dragging 1 onto 3 gives at 2 and then 2, 3, 1, 4, so it lands after
        // 3. Dragging 4 onto 2 gives at 1 and then 1, 4, 2, 3, so it lands before 2. The clamp
        // keeps an unknown target (-1) at the front.
        ids.Insert(Math.Clamp(at, 0, ids.Count), from.Value);

        try
        {
            // The whole new order is sent in one call, and the parent reloads only after it
            // succeeds.
            await MeetingsApi.ReorderMeetingItemsAsync(Api, Meeting.Id, ids);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>Which side of this item what is being dragged is laid, <c>before</c> or <c>after</c>, if hovering over it.</summary>
    private string? DropEdge(int itemId) =>
        _dropTarget == itemId && _dragging is { } from && from != itemId
            ? (Ordered.Select(i => i.Id).ToList().IndexOf(from) is var i
                && i < Ordered.Select(i => i.Id).ToList().IndexOf(itemId)
               ? "after"
               : "before")
            : null;

    /// <summary>
    /// Only Alt with ArrowUp or ArrowDown moves an item, one place at a time. Every other key, and
    /// any key once Ended is true, does nothing.
    /// </summary>
    private Task ListKeyAsync(KeyboardEventArgs e, MeetingItemDto item) =>
        !e.AltKey || Ended || e.Key is not ("ArrowUp" or "ArrowDown") ? Task.CompletedTask
            : MoveItemAsync(item, e.Key == "ArrowUp" ? -1 : 1);

    /// <summary>
    /// Swaps the item with its neighbour in the current order and sends the whole order. A move
    /// past either end, such as the first item going up (to = -1), does nothing.
    /// </summary>
    private async Task MoveItemAsync(MeetingItemDto item, int by)
    {
        var ids = Ordered.Select(i => i.Id).ToList();
        var at = ids.IndexOf(item.Id);
        var to = at + by;
        if (to < 0 || to >= ids.Count) return;
        (ids[at], ids[to]) = (ids[to], ids[at]);
        try
        {
            await MeetingsApi.ReorderMeetingItemsAsync(Api, Meeting.Id, ids);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    private async Task MoveQuestionAsync(MeetingQuestionDto q, int by)
    {
        // Needs the questions loaded and a saved item on the form, since the order is sent under
        // the item's id.
        if (_questions is null || _form is not { Id: > 0 } f) return;
        var ids = _questions.Select(x => x.Id).ToList();
        var at = ids.IndexOf(q.Id);
        var to = at + by;
        if (to < 0 || to >= ids.Count) return;
        (ids[at], ids[to]) = (ids[to], ids[at]);
        try
        {
            await MeetingsApi.ReorderMeetingQuestionsAsync(Api, Meeting.Id, f.Id, ids);
            // The questions are reloaded so the list shows the server's order.
            await LoadQuestionsAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }
    
    /// <summary>A question was added, removed, or changed — the item changes with it.</summary>
    private async Task QuestionChangedAsync()
    {
        _question = null;                    // back to the list, after a save as after a delete
        // OnChanged comes before the reload, so the parent's item is fresh too.
        await OnChanged.InvokeAsync();
        await LoadQuestionsAsync();
    }

    /// <summary>The kept banks, opened from the item or from the page.</summary>
    private async Task OpenBanksAsync()
    {
        // Opening the banks always leaves keep mode and clears any bank, its questions, the ticks
        // and the bank message.
        _keeping = false;
        _bank = null; _bankQuestions = null; _chosen.Clear();
        _bankProblem = null;
        // On failure the list is set to null and the message goes to _problem, not _bankProblem.
        try { _banks = await MeetingsApi.GetQuestionBanksAsync(Api); }
        catch (Exception ex) { _problem = ex.ToUserMessage(); _banks = null; }
    }

    /// <summary>Keep the item's own questions for any meeting, to come back to.</summary>
    private async Task OpenKeepAsync()
    {
        await OpenBanksAsync();
        // Set after OpenBanksAsync returns, because that call resets it to false.
        _keeping = true;
        _newBankName = null;
    }

    private async Task PickBankAsync(MeetingQuestionBankDto b)
    {
        _bank = b; _chosen.Clear(); _bankQuestions = null;
        if (_keeping) return;                // no questions to read — a name, and the item's own
        // On failure the list becomes empty rather than null, alongside the message.
        try { _bankQuestions = await MeetingsApi.GetBankQuestionsAsync(Api, b.Id); }
        catch (Exception ex) { _bankProblem = ex.ToUserMessage(); _bankQuestions = []; }
    }

    private void Choose(int id, bool on)
    {
        // Ids are kept in a set, so ticking twice or unticking an id not held changes nothing.
        if (on) _chosen.Add(id); else _chosen.Remove(id);
    }

    private void ToggleAll()
    {
        if (_bankQuestions is null) return;
        // Only counts are compared. With 3 of 5 ticked, all 5 become ticked; with all 5 ticked,
        // all are cleared.
        if (_chosen.Count == _bankQuestions.Count) _chosen.Clear();
        else foreach (var q in _bankQuestions) _chosen.Add(q.Id);
    }

    private async Task CopyAsync()
    {
        // Copying needs a saved item on the form.
        if (_form is not { Id: > 0 } item) return;
        _busy = true; _bankProblem = null;
        try
        {
            if (_keeping)
            {
                // In keep mode the picked bank is used; if none is picked, a bank is made from the
                // typed name. With neither, it returns without saving anything, and finally still
                // clears _busy.
                var bank = _bank ?? (string.IsNullOrWhiteSpace(_newBankName)
                    ? null
                    : await MeetingsApi.CreateQuestionBankAsync(Api,
                        new SaveQuestionBankRequest { Name = _newBankName.Trim() }));
                if (bank is null) return;
                // All of the item's loaded questions are kept, or an empty list when none are
                // loaded.
                await MeetingsApi.SaveMeetingQuestionsToBankAsync(
                    Api, Meeting.Id, item.Id, bank.Id, _questions?.Select(q => q.Id).ToList() ?? []);
            }
            else if (_bank is not null)
                await MeetingsApi.AddMeetingQuestionsFromBankAsync(
                    Api, Meeting.Id, item.Id, _bank.Id, _chosen.ToList());
            _banks = null;                // the count
            // The parent and the item's questions reload only after the copy succeeds.
            await OnChanged.InvokeAsync();
            await LoadQuestionsAsync();
        }
        catch (Exception ex) { _bankProblem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    // The picture for each kind of item.
    private static string Snippet(MeetingItemKind kind) => kind switch
    {
        MeetingItemKind.PartnerShow or MeetingItemKind.PartnerShowcase =>
            "<rect x=\"14\" y=\"12\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"12\" width=\"30\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"22\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"22\" width=\"30\" height=\"4\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"32\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"32\" width=\"30\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"64\" y=\"12\" width=\"42\" height=\"6\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"64\" y=\"24\" width=\"40\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"64\" y=\"32\" width=\"34\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"64\" y=\"40\" width=\"38\" height=\"4\" rx=\"2\"/>",

        // A screen with the play mark
        MeetingItemKind.YouTubeVideo =>
            "<rect x=\"14\" y=\"12\" width=\"92\" height=\"44\" rx=\"4\"/>" +
            "<path d=\"M53 24 L71 34 L53 44 Z\" class=\"k\"/>",

        // A page, with its heading
        MeetingItemKind.Guide =>
            "<rect x=\"14\" y=\"12\" width=\"40\" height=\"6\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"92\" height=\"3\" rx=\"1.5\"/>" +
            "<rect x=\"14\" y=\"31\" width=\"92\" height=\"3\" rx=\"1.5\"/>" +
            "<rect x=\"14\" y=\"38\" width=\"70\" height=\"3\" rx=\"1.5\"/>" +
            "<rect x=\"14\" y=\"48\" width=\"30\" height=\"5\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"57\" width=\"84\" height=\"3\" rx=\"1.5\"/>",

        // A phone screen, with its button
        MeetingItemKind.Demo =>
            "<rect x=\"46\" y=\"8\" width=\"28\" height=\"52\" rx=\"5\"/>" +
            "<rect x=\"51\" y=\"16\" width=\"18\" height=\"4\" rx=\"2\" class=\"b\"/>" +
            "<rect x=\"51\" y=\"24\" width=\"18\" height=\"14\" rx=\"2\" class=\"b\"/>" +
            "<rect x=\"51\" y=\"44\" width=\"18\" height=\"8\" rx=\"3\" class=\"k\"/>",

        MeetingItemKind.Event =>
            "<rect x=\"14\" y=\"10\" width=\"70\" height=\"6\" rx=\"2\" class=\"k\"/>" +
            "<circle cx=\"100\" cy=\"13\" r=\"6\" class=\"r\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"44\" height=\"14\" rx=\"3\"/>" +
            "<rect x=\"62\" y=\"24\" width=\"44\" height=\"14\" rx=\"3\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"42\" width=\"44\" height=\"14\" rx=\"3\"/>" +
            "<rect x=\"62\" y=\"42\" width=\"44\" height=\"14\" rx=\"3\"/>",

        MeetingItemKind.Question =>
            "<rect x=\"14\" y=\"10\" width=\"60\" height=\"6\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"78\" height=\"8\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"36\" width=\"46\" height=\"8\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"48\" width=\"62\" height=\"8\" rx=\"2\"/>",

        _ => LayoutPic(MeetingSlideLayout.Title),
    };

    /// <summary>
    /// Returns SVG shapes as markup text for a slide layout's thumbnail, with class "k" on the
    /// marked parts. Any layout not listed, Title among them, gets the default: a heading and three
    /// lines. Snippet also falls back to it for kinds it does not list.
    /// </summary>
    private static string LayoutPic(MeetingSlideLayout layout) => layout switch
    {
        MeetingSlideLayout.Section =>
            "<rect x=\"20\" y=\"28\" width=\"80\" height=\"10\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"34\" y=\"44\" width=\"52\" height=\"4\" rx=\"2\"/>",

        MeetingSlideLayout.TwoColumn =>
            "<rect x=\"14\" y=\"10\" width=\"50\" height=\"7\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"40\" height=\"5\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"34\" width=\"40\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"42\" width=\"34\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"66\" y=\"24\" width=\"40\" height=\"5\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"66\" y=\"34\" width=\"40\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"66\" y=\"42\" width=\"30\" height=\"4\" rx=\"2\"/>",

        MeetingSlideLayout.Statement =>
            "<rect x=\"14\" y=\"20\" width=\"92\" height=\"9\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"33\" width=\"70\" height=\"9\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"50\" width=\"34\" height=\"4\" rx=\"2\"/>",

        MeetingSlideLayout.Quote =>
            "<rect x=\"14\" y=\"18\" width=\"3\" height=\"32\" class=\"k\"/>" +
            "<rect x=\"22\" y=\"22\" width=\"24\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"22\" y=\"32\" width=\"56\" height=\"12\" rx=\"2\" class=\"k\"/>",

        MeetingSlideLayout.BigNumber =>
            "<rect x=\"14\" y=\"14\" width=\"40\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"80\" height=\"10\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"40\" width=\"60\" height=\"4\" rx=\"2\"/>",

        MeetingSlideLayout.Agenda =>
            "<rect x=\"14\" y=\"10\" width=\"34\" height=\"7\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"24\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"24\" width=\"60\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"33\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"33\" width=\"50\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"42\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"42\" width=\"56\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"51\" width=\"6\" height=\"4\" class=\"k\"/>" +
            "<rect x=\"24\" y=\"51\" width=\"44\" height=\"4\" rx=\"2\"/>",

        MeetingSlideLayout.Picture =>
            "<rect x=\"14\" y=\"16\" width=\"56\" height=\"10\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"34\" width=\"76\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"44\" width=\"60\" height=\"4\" rx=\"2\"/>",

        _ =>
            "<rect x=\"14\" y=\"12\" width=\"56\" height=\"8\" rx=\"2\" class=\"k\"/>" +
            "<rect x=\"14\" y=\"28\" width=\"86\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"38\" width=\"76\" height=\"4\" rx=\"2\"/>" +
            "<rect x=\"14\" y=\"48\" width=\"82\" height=\"4\" rx=\"2\"/>",
    };
}
