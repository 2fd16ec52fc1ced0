/*
 * Renders the editor for one quiz question field as a render tree built by hand. The parts are the
 * question text, the answers with a right-answer tick on each, whether one or several answers are
 * right, text shown when right, what happens when wrong, and optional reading text, document, link
 * and video. The component never changes Field in place. Each edit builds a new record with `with`
 * and hands it to the parent through FieldChanged, so the screen changes only once the parent
 * passes the new Field back. Answer keys and labels live in Field.Options, while the right keys
 * and every other quiz setting live in Field.Quiz. A chosen document is first sent through the
 * injected API client, and only the id that comes back is written into the quiz.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Client;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers
{
    /// <summary>
    ///   The drawer for a question of a test. The question comes first, then the answers and
    ///   whether each is right. Below them are what is shown when the answer is right, what
    ///   happens when it is wrong, and a reading, a document, a link or a video.
    ///
    ///   A document is stored at once under the form's reading scope.
    /// </summary>
    public class FdQuizQuestion : ComponentBase
    {
        /// <summary>
        /// These are the segment values FdSeg reports back; SetSeveral and the When wrong handler
        /// compare against them to turn the choice into a bool.
        /// </summary>
        private const string One = "one";
        private const string Several = "several";
        private const string Retry = "retry";
        private const string Ack = "ack";

        /// <summary>
        /// Value and label pairs for the Right answers segment; the selected value is Several or
        /// One, chosen from Q.Several.
        /// </summary>
        private static readonly IReadOnlyList<(string Value, string Label)> Kinds = new (string, string)[]
        {
            (One, "One is right"),
            (Several, "Several are right"),
        };


        /// <summary>
        /// Same shape for the When wrong segment, which maps onto Q.RetryWhenWrong.
        /// </summary>
        private static readonly IReadOnlyList<(string Value, string Label)> Wrongs = new (string, string)[]
        {
            (Ack, "Read and acknowledge"),
            (Retry, "Read and answer again"),
        };
        /// <summary>
        /// 25 × 1024 × 1024 = 26,214,400 bytes. It is checked against the file size before reading,
        /// and it is also passed to OpenReadStream as that stream's limit.
        /// </summary>
        private const long MaxDocumentBytes = 25L * 1024 * 1024;
        /// <summary>
        /// True from the start of an upload to its end; while true, the picker text reads Adding…
        /// and the picker is disabled.
        /// </summary>
        private bool _uploading;
        /// <summary>
        /// The message shown under the document picker. It is cleared at the start of each pick and
        /// set when a file is too large or an upload fails.
        /// </summary>
        private string? _docFailure;

        /// <summary>
        /// Defaults to an empty definition so that Q and Field.Options can be read before the
        /// parent sets this parameter.
        /// </summary>
        [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
        [Parameter] public EventCallback<FormFieldDef> FieldChanged { get; set; }
        [Inject] private IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>
        /// Falls back to a fresh empty definition while Field.Quiz is null, so the first edit
        /// through SetQ creates the quiz part. Each read goes back to Field, so it shows the last
        /// Field the parent passed in, not an edit still waiting on the parent.
        /// </summary>
        private FormQuizQuestionDef Q => Field.Quiz ?? new FormQuizQuestionDef();

        /// <summary>
        /// Sequence numbers are fixed per position in the code, not per element, so the answer loop
        /// reuses 31 to 57 for every answer and the renderer matches answers by their order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fd-f");
            builder.AddMarkupContent(2, "<label class=\"fd-fl\" for=\"fd-qz-q\">Question</label>\r\n    ");
            builder.OpenElement(3, "textarea");
            builder.AddAttribute(4, "id", "fd-qz-q");
            builder.AddAttribute(5, "class", "fd-ta");
            builder.AddAttribute(6, "rows", "2");
            builder.AddAttribute(7, "value", Q.Question);
            // The question is trimmed but kept as a string even when empty, unlike the optional
            // fields, which go through Opt and become null.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { Question = Text(e).Trim() })));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    ");
            builder.OpenComponent<DsGrammar>(10);
            builder.AddComponentParameter(11, "Value", Q.Question);
            builder.AddComponentParameter(12, "Label", "Question");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "fd-f");
            builder.AddMarkupContent(16, "<span class=\"fd-fl\">Right answers</span>\r\n    ");
            builder.OpenComponent<FdSeg>(17);
            builder.AddComponentParameter(18, "Full", true);
            builder.AddComponentParameter(19, "Label", "Right answers");
            builder.AddComponentParameter(20, "Options", Kinds);
            builder.AddComponentParameter(21, "Value", Q.Several ? Several : One);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, SetSeveral));
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\r\n    ");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "fd-fh");
            builder.AddContent(26, Q.Several ? "They tick every right answer and nothing else." : "One answer is right.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "fd-f");
            builder.AddMarkupContent(30, "<span class=\"fd-fl\">Answers</span>");
            for (var i = 0; i < Field.Options.Count; i++)
            {
                // Copies i because a for loop's variable is shared by every pass; without the
                // copy, each Remove and SetLabel lambda would see the final count and index past
                // the end of the list.
                var at = i;
                var option = Field.Options[at];
                // An answer is right when its key, not its position, is in Correct, so removing
                // another answer leaves this tick in place.
                var right = Q.Correct.Contains(option.Key);
                // Position 0 gives A and 1 gives B. Add is offered only below eight answers, so
                // answers added here are lettered A to H.
                var letter = (char)('A' + at);

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "fd-qz-a");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "fd-qz-l");
                builder.AddAttribute(35, "aria-hidden", "true");
                builder.AddContent(36, letter);
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n            ");
                builder.OpenElement(38, "input");
                builder.AddAttribute(39, "class", "fd-in");
                builder.AddAttribute(40, "aria-label", $"Answer {letter}");
                builder.AddAttribute(41, "value", option.Label);
                builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetLabel(at, Text(e))));
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n            ");
                builder.OpenElement(44, "label");
                builder.AddAttribute(45, "class", "fm-ack fd-qz-r");
                builder.OpenElement(46, "input");
                builder.AddAttribute(47, "type", "checkbox");
                builder.AddAttribute(48, "checked", right);
                // Passes the key because Correct holds keys, not positions.
                builder.AddAttribute(49, "onchange", EventCallback.Factory.Create(this, () => ToggleRight(option.Key)));
                builder.CloseElement();
                builder.AddMarkupContent(50, "<span>Right</span>");
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n            ");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "class", "fd-lnk");
                builder.AddAttribute(55, "aria-label", $"Remove answer {letter}");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create(this, () => Remove(at)));
                builder.AddContent(57, "Remove");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Shows the add button only while there are fewer than eight answers; a Field that
            // already holds more still renders all of them but cannot grow here.
            if (Field.Options.Count < 8)
            {
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "type", "button");
                builder.AddAttribute(60, "class", "fd-lnk");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create(this, Add));
                builder.AddContent(62, "Add an answer");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "fd-f");
            builder.AddMarkupContent(66, "<label class=\"fd-fl\" for=\"fd-qz-right\">Shown when right · optional</label>\r\n    ");
            builder.OpenElement(67, "input");
            builder.AddAttribute(68, "id", "fd-qz-right");
            builder.AddAttribute(69, "class", "fd-in");
            builder.AddAttribute(70, "value", Q.Right);
            // Opt stores blank or whitespace-only text as null, and the same holds for the
            // reading, link and video labels below.
            builder.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { Right = Opt(e) })));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "fd-f");
            builder.AddMarkupContent(75, "<span class=\"fd-fl\">When wrong</span>\r\n    ");
            builder.OpenComponent<FdSeg>(76);
            builder.AddComponentParameter(77, "Full", true);
            builder.AddComponentParameter(78, "Label", "When wrong");
            builder.AddComponentParameter(79, "Options", Wrongs);
            builder.AddComponentParameter(80, "Value", Q.RetryWhenWrong ? Retry : Ack);
            // Any value other than Retry, including Ack, sets RetryWhenWrong to false.
            builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetQ(Q with { RetryWhenWrong = v == Retry })));
            builder.CloseComponent();
            builder.AddMarkupContent(82, "\r\n    ");
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "fd-fh");
            builder.AddContent(85, Q.RetryWhenWrong
                ? "They see the reading, not the right answer, and answer until they get it right."
                : "They see their answer, the right answer and the reading, and tick that they understand it to move on.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "fd-f");
            builder.AddMarkupContent(89, "<label class=\"fd-fl\" for=\"fd-qz-read\">What they read · text</label>\r\n    ");
            builder.OpenElement(90, "textarea");
            builder.AddAttribute(91, "id", "fd-qz-read");
            builder.AddAttribute(92, "class", "fd-ta");
            builder.AddAttribute(93, "rows", "3");
            builder.AddAttribute(94, "value", Q.Reading);
            builder.AddAttribute(95, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { Reading = Opt(e) })));
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n    ");
            builder.OpenComponent<DsGrammar>(97);
            builder.AddComponentParameter(98, "Value", Q.Reading);
            builder.AddComponentParameter(99, "Label", "What they read");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n");

            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "fd-f");
            builder.AddMarkupContent(103, "<span class=\"fd-fl\">A document · optional</span>");
            // With a stored document, shows its name and a Remove button; otherwise it shows the
            // picker.
            if (Q.DocumentId.HasValue)
            {
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "fd-two");
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "fd-in fd-docname");
                builder.AddAttribute(108, "title", Q.DocumentName);
                // The shown name falls back to the word Document when the stored name is null.
                builder.AddContent(109, Q.DocumentName ?? "Document");
                builder.CloseElement();
                builder.AddMarkupContent(110, "\r\n            ");
                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "fd-btn");
                // Clears only the reference held in the quiz; no API call is made here.
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create(this, () => SetQ(Q with { DocumentId = null, DocumentName = null })));
                builder.AddContent(115, "Remove");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(116, "label");
                builder.AddAttribute(117, "class", "fd-btn fd-docpick");
                // The label wraps the InputFile, so clicking the label text opens the file
                // chooser.
                builder.AddContent(118, _uploading ? "Adding…" : "Choose a document");
                builder.AddMarkupContent(119, "\r\n            ");
                builder.OpenComponent<InputFile>(120);
                builder.AddComponentParameter(121, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickDocumentAsync));
                // Disabled while an upload runs, so a second file can't be picked before the first
                // one finishes.
                builder.AddComponentParameter(122, "disabled", _uploading);
                builder.AddComponentParameter(123, "aria-label", "Choose a document to read");
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_docFailure is { } failure)
            {
                builder.OpenElement(124, "span");
                builder.AddAttribute(125, "class", "fd-fh");
                builder.AddAttribute(126, "role", "alert");
                builder.AddContent(127, failure);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n");

            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "fd-f");
            builder.AddMarkupContent(131, "<span class=\"fd-fl\">A link · optional</span>\r\n    ");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "fd-two");
            builder.OpenElement(134, "input");
            builder.AddAttribute(135, "class", "fd-in");
            builder.AddAttribute(136, "aria-label", "Link, what it is called");
            builder.AddAttribute(137, "placeholder", "What it is called");
            builder.AddAttribute(138, "value", Q.LinkLabel);
            builder.AddAttribute(139, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { LinkLabel = Opt(e) })));
            builder.CloseElement();
            builder.AddMarkupContent(140, "\r\n        ");
            builder.OpenElement(141, "input");
            builder.AddAttribute(142, "class", "fd-in");
            builder.AddAttribute(143, "aria-label", "Link, address");
            builder.AddAttribute(144, "placeholder", "https://");
            builder.AddAttribute(145, "value", Q.LinkUrl);
            // Url keeps only absolute http or https addresses and stores anything else as null;
            // the video address below works the same way.
            builder.AddAttribute(146, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { LinkUrl = Url(e) })));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(147, "\r\n");

            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "fd-f");
            builder.AddMarkupContent(150, "<span class=\"fd-fl\">A video link · optional</span>\r\n    ");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "fd-two");
            builder.OpenElement(153, "input");
            builder.AddAttribute(154, "class", "fd-in");
            builder.AddAttribute(155, "aria-label", "Video, what it is called");
            builder.AddAttribute(156, "placeholder", "What it is called");
            builder.AddAttribute(157, "value", Q.VideoLabel);
            builder.AddAttribute(158, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { VideoLabel = Opt(e) })));
            builder.CloseElement();
            builder.AddMarkupContent(159, "\r\n        ");
            builder.OpenElement(160, "input");
            builder.AddAttribute(161, "class", "fd-in");
            builder.AddAttribute(162, "aria-label", "Video, address");
            builder.AddAttribute(163, "placeholder", "https://");
            builder.AddAttribute(164, "value", Q.VideoUrl);
            builder.AddAttribute(165, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQ(Q with { VideoUrl = Url(e) })));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every quiz edit goes through here, building a new Field with only Quiz replaced. Field
        /// itself is not updated until the parent re-renders, so two SetQ calls in one handler
        /// would each start from the same old Field, and the second would drop the first.
        /// </summary>
        private Task SetQ(FormQuizQuestionDef q) => FieldChanged.InvokeAsync(Field with { Quiz = q });

        /// <summary>
        ///   The document a reading refers to is stored at once. The choice is set once the id
        ///   comes back, so the definition never names a file that is not there yet.
        /// </summary>
        private async Task PickDocumentAsync(InputFileChangeEventArgs e)
        {
            var file = e.File;
            _docFailure = null;
            // Oversize files are refused before any bytes are read. For example, a 30 MB file sets
            // the message and returns with _uploading still false.
            if (file.Size > MaxDocumentBytes)
            {
                _docFailure = $"{file.Name} is larger than 25 MB.";
                return;
            }

            // Blazor re-renders at the handler's first await and again when it ends, so the picker
            // shows Adding… during the copy and the upload.
            _uploading = true;
            try
            {
                // The whole file is buffered in memory because the upload call takes a byte array.
                using var buffer = new MemoryStream();
                await using (var content = file.OpenReadStream(MaxDocumentBytes))
                    await content.CopyToAsync(buffer);

                // The document is stored under the key FormRules.ReadingId gives for this field.
                // The content type falls back to application/octet-stream when the browser reports
                // none.
                var id = await Api.UploadDocumentAsync(
                    "FormReading", FormRules.ReadingId(Field.Key), "QuizReading", file.Name,
                    string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType, buffer.ToArray());

                // Reached only after the upload returns an id, so a failed upload leaves
                // DocumentId as it was.
                await SetQ(Q with { DocumentId = id, DocumentName = file.Name });
            }
            catch (Exception ex)
            {
                // Any exception, including one from the stream's own size limit, becomes the
                // message below the picker.
                _docFailure = $"The document was not added: {ex.ToUserMessage()}";
            }
            finally
            {
                // Reset on failure as well, so the picker is enabled again.
                _uploading = false;
            }
        }

        /// <summary>
        ///   Going back to one right answer keeps only the first answer that was marked right.
        /// </summary>
        private Task SetSeveral(string v)
        {
            // Any value other than Several counts as one right answer.
            var several = v == Several;
            // Correct keeps keys in the order they were ticked. For example, [a3, a1] becomes [a3]
            // when switching to one right answer; in several mode the list is kept as it is.
            return SetQ(Q with
            {
                Several = several,
                Correct = several ? Q.Correct : Q.Correct.Take(1).ToList(),
            });
        }

        /// <summary>
        /// Unticking removes the key in either mode. Ticking appends in several mode but replaces
        /// in one mode: with Correct [a1], ticking a2 gives [a1, a2] in several mode and [a2] in
        /// one mode.
        /// </summary>
        private Task ToggleRight(string key)
            => SetQ(Q with
            {
                Correct = Q.Correct.Contains(key)
                    ? Q.Correct.Where(k => k != key).ToList()
                    : Q.Several ? [.. Q.Correct, key] : [key],
            });

        private Task SetLabel(int at, string label)
        {
            // Copies the list so Field.Options itself is left unchanged; the new list goes out
            // inside a new Field.
            var options = Field.Options.ToList();
            // The label is trimmed, and an empty label stays an empty string.
            options[at] = options[at] with { Label = label.Trim() };
            return FieldChanged.InvokeAsync(Field with { Options = options });
        }

        /// <summary>
        ///   The next key not in use, so adding after removing one answer does not reuse a key
        ///   that still means something.
        /// </summary>
        private Task Add()
        {
            // Tries a1, a2 and so on, stopping at the first key not in use. With a1 and a3 left
            // after removing a2, the new answer gets a2, which Remove has already taken out of
            // Correct. With a1, a2 and a3, it gets a4.
            var n = 1;
            while (Field.Options.Any(o => o.Key == $"a{n}")) n++;
            // The new answer starts with an empty label and is not marked right.
            return FieldChanged.InvokeAsync(Field with { Options = [.. Field.Options, new FormOptionDef($"a{n}", "")] });
        }

        private Task Remove(int at)
        {
            // The key is read before the list is filtered, so the key taken out of Correct is the
            // one being removed.
            var key = Field.Options[at].Key;
            // Options and Quiz change in one Field, because two separate calls would each start
            // from the old Field and the second would undo the first.
            return FieldChanged.InvokeAsync(Field with
            {
                Options = Field.Options.Where((_, i) => i != at).ToList(),
                Quiz = Q with { Correct = Q.Correct.Where(k => k != key).ToList() },
            });
        }

        /// <summary>
        /// A null event value gives an empty string.
        /// </summary>
        private static string Text(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;

        private static string? Opt(ChangeEventArgs e)
        {
            var value = Text(e).Trim();
            // Trimmed text that ends up empty becomes null.
            return value.Length > 0 ? value : null;
        }

        private static string? Url(ChangeEventArgs e)
        {
            var value = Opt(e);
            // Text with no scheme fails the absolute parse, and an ftp address fails the scheme
            // test; both give null. The stored value is the parsed form from ToString, so a bare
            // host gains a trailing slash.
            return value is not null && Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? uri.ToString() : null;
        }
    }
}
