/*
 * Holds the static choice lists and editing models behind the meeting programme editor.
 * LookChoices supplies value and label pairs for the slide look pickers, and Adds lists the item
 * kinds the programme offers with a tip for each. ItemForm holds one item's editable state, and
 * its point lists are made of Pt lines. JoinPoints turns a list of Pt back into stored text by
 * passing LinesOf's output to MeetingSlides.JoinPointLines.
 */
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>The programme of a meeting: the items in order, and the slide editor that shapes the one selected.</summary>
public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    /// <summary>
    /// Each entry pairs a value from Low with a display label. Background and font labels are the
    /// raw enum names, while pattern labels are written out, so ContourLines shows as "Contour
    /// lines". Only the six listed patterns are offered.
    /// </summary>
    static readonly Dictionary<string, IReadOnlyList<(string V, string L)>> LookChoices = new()
    {
        ["bg"]      = Enum.GetValues<MeetingSlideBackground>().Select(b => (Low(b), b.ToString())).ToList(),
        ["font"]    = Enum.GetValues<MeetingSlideFont>().Select(b => (Low(b), b.ToString())).ToList(),
        ["pattern"] = new[] { (Low(MeetingSlidePattern.None), "None"), (Low(MeetingSlidePattern.ContourLines), "Contour lines"),
                              (Low(MeetingSlidePattern.Waves), "Waves"), (Low(MeetingSlidePattern.DotGrid), "Dot grid"),
                              (Low(MeetingSlidePattern.Diagonals), "Diagonals"), (Low(MeetingSlidePattern.Bubbles), "Bubbles") },
    };

    // What the programme can take, each with a line about what it is for.
    static readonly IReadOnlyList<(MeetingItemKind Kind, string Name, string Tip)> Adds =
    [
        (MeetingItemKind.Page,     "A topic",             "Something to talk about, with no slide: its points beside the agenda"),
        (MeetingItemKind.Carryover,"Matters arising",     "Last time's actions still open, marked done or carried"),
        (MeetingItemKind.Video,    "A video",             "Plays on the screen from YouTube"),
        (MeetingItemKind.Help,     "A guide",             "A Help page on the screen, and on the phones to read"),
        (MeetingItemKind.Try,      "Something to try",    "Sends every phone in the room to a screen of the app"),
        (MeetingItemKind.Game,     "A quickfire game",    "Timed questions the tables answer on their phones"),
        (MeetingItemKind.Poll,     "A poll",              "A question the room answers, with no right answer"),
    ];

    /// <summary>
    /// Editable copy of one programme item, covering slide look, text, point lists, notes and game
    /// settings.
    /// </summary>
    sealed class ItemForm
    {
        public int Id;
        public MeetingItemKind Kind;
        public MeetingSlideLayout Layout;
        public bool LargeText;
        public MeetingSlideBackground? Background;
        public MeetingSlideFont? Font;
        public MeetingSlidePattern? Pattern;
        public string Title = string.Empty;
        public string? Body;
        public List<Pt> Points = new();

        public List<Pt> LeftPoints = new();
        public List<Pt> RightPoints = new();
        public string? LeftHead, RightHead, Callout;
        public string? Notes;

        public bool Builds;
        public int? PictureId;
        public bool ScoresAfterEach;
        public int QuestionCount;
        /// <summary>
        /// A new form starts with 20 seconds and 1000 points as its defaults.
        /// </summary>
        public int DefaultSeconds = 20, DefaultPoints = 1000;
        public int? PlannedMinutes;

        public int? OwnerUserId;
    }

    sealed class Pt
    {
        public string Text = string.Empty;

        /// <summary>Indented under the line before it.</summary>
        public bool Under;
        /// <summary>
        /// Blazor handle to the element rendered for this point line.
        /// </summary>
        public ElementReference Box;

        public Pt()
        {
        }

        /// <summary>
        /// Copies the text and the indent flag from a stored point line.
        /// </summary>
        public Pt(MeetingSlides.PointLine l)
        {
            Text = l.Text;
            Under = l.Under;
        }
    }

    /// <summary>
    /// The result is nullable, following JoinPointLines.
    /// </summary>
    static string? JoinPoints(List<Pt> xs) => MeetingSlides.JoinPointLines(LinesOf(xs));
}
