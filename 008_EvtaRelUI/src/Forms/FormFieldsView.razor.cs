/*
 * Renders A Filing Form's Sections And Fields For Writing, Reading Or The Record View, Deciding
 * Per Section Whether It Is Written, Read, Waiting Or Hidden From The Step Being Written And The
 * Steps Reached. BuildRenderTree Walks Body.Sections, Asks ModeOf For Each Section's Mode, Filters
 * Its Fields By Rules, Answers And Mode, Then Hands Each Field To FormField Or, For The First Quiz
 * Question, To The Quiz Run Or Read Component. Header Notes Come From Meta In The Normal View And
 * From By In The Record View, Both Naming Steps Through StepName. Edits Flow Out Through Changed
 * As A Key And Value Pair, While Uploads, Sends And Opens Go Back Through The Matching Callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvtaRel.UI.Forms.Phone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The Run, Read And Review Views Of A Filing Form, Written Once, Here.
/// Each Section Is Written, Read, Waiting Or Hidden, Depending On The Step Being Written
/// And The Steps The Record Has Reached.</summary>
public class FormFieldsView : ComponentBase
{
    /// <summary>
    /// Sequence Numbers Are Fixed Per Call Site, Not Counters, So Every Section And Field In The
    /// Loops Reuses The Same Numbers, And SetKey On The Field Key Keeps Fields Apart When The Set
    /// Of Shown Fields Changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-gf");
        // A Null Value Leaves The data-record Attribute Off Entirely Outside The Record View.
        __builder.AddAttribute(2, "data-record", Record ? "1" : null);
        foreach (FormSectionDef section in Body.Sections)
        {
            SectionMode mode = ModeOf(section);
            if (mode == SectionMode.Hidden)
                continue;
            // The Record View Drops Sections Whose Step Has Not Been Reached, While The Normal
            // View Still Lists Them With A Not Started Note And No Fields.
            if (Record && mode == SectionMode.Waiting)
                continue;

            // A Field Is Kept When The Rules Show It, Or When ReadsEveryAnswer Is Set, The Section
            // Is Not Being Written And The Field Has An Answer. Writing Also Drops Off And Derived
            // Fields, While Reading Keeps An Off Field Only If It Is Answered. For Example, An Off
            // Field Holding An Answer Appears In A Read Section But Not In A Written One.
            List<FormFieldDef> fields = section.Fields
                .Where(f => (FormRules.IsShown(f, Answers) || ReadsEveryAnswer && mode != SectionMode.Write && Answered(f))
                    && (mode == SectionMode.Write ? !f.Off && !f.Derived : !f.Off || Answered(f)))
                .ToList();

            __builder.OpenElement(3, "section");
            __builder.AddAttribute(4, "class", "fm-gsec");
            __builder.AddAttribute(5, "aria-label", section.Title);
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "fm-gh");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "fm-gt");
            __builder.AddContent(10, section.Title);
            __builder.CloseElement();
            // The Record View Shows Who Filled The Section And When; The Normal View Shows A Gap
            // And A Note On The Step.
            if (Record)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "fm-k");
                __builder.AddContent(13, By(section, mode));
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(14, "<span class=\"fm-gap\"></span>\r\n                    ");
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "fm-k");
                __builder.AddContent(17, Meta(section, mode));
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Waiting Sections Show Only Their Header, Without Subtitle Or Fields.
            if (mode != SectionMode.Waiting && !string.IsNullOrEmpty(section.Sub))
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "fm-gsub");
                __builder.AddContent(20, section.Sub);
                __builder.CloseElement();
            }

            if (mode != SectionMode.Waiting)
            {
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "fm-gg");
                __builder.AddAttribute(23, "data-write", mode == SectionMode.Write ? "1" : "0");
                __builder.AddAttribute(24, "data-rows", "1");
                foreach (FormFieldDef field in fields)
                {
                    // Leave Rules Can Hide Some Fields While Writing, And A Leave Marked Beside
                    // Hides The bal Field In Every Mode.
                    if (mode == SectionMode.Write && PfLeaveRules.HiddenWhileWriting(field.Key, Leave))
                        continue;
                    if (Leave is { Beside: true } && field.Key == "bal")
                        continue;

                    // Every Quiz Question Is A Field, But Only The First One In The Definition
                    // Gets A Slot, Where One Quiz Component Receives The Whole Body And Quiz
                    // State; Later Questions Are Skipped. FirstQuiz Is Worked Out Again On Each
                    // Access.
                    if (field.Kind == FormFieldKind.Quiz && field.Quiz != null)
                    {
                        if (field.Key != FirstQuiz)
                            continue;

                        __builder.OpenElement(25, "div");
                        __builder.AddAttribute(26, "class", "fm-f");
                        __builder.SetKey(field.Key);
                        if (mode == SectionMode.Write)
                        {
                            __builder.OpenComponent<FormQuizRun>(27);
                            __builder.AddComponentParameter(28, "Body", Body);
                            __builder.AddComponentParameter(29, "Quiz", Quiz);
                            __builder.AddComponentParameter(30, "RecordId", RecordId);
                            __builder.AddComponentParameter(31, "Moved", EventCallback.Factory.Create<FormRecordDto>(this, Uploaded));
                            __builder.AddComponentParameter(32, "Send", EventCallback.Factory.Create(this, Send));
                            __builder.AddComponentParameter(33, "Preview", Preview);
                            // A Marked Question Key Is Passed On With Its Current Answer From
                            // Answers, In The Same Shape As A Field Change.
                            __builder.AddComponentParameter(34, "Marked", EventCallback.Factory.Create<string>(this,
                                k => Changed.InvokeAsync((k, Answers.GetValueOrDefault(k)))));
                            __builder.CloseComponent();
                        }
                        else if (Quiz != null)
                        {
                            __builder.OpenComponent<FormQuizRead>(35);
                            __builder.AddComponentParameter(36, "Body", Body);
                            __builder.AddComponentParameter(37, "Quiz", Quiz);
                            __builder.CloseComponent();
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenComponent<FormField>(38);
                        __builder.AddComponentParameter(39, "Field", field);
                        __builder.AddComponentParameter(40, "Answers", Answers);
                        __builder.AddComponentParameter(41, "Body", Body);
                        __builder.AddComponentParameter(42, "Writing", mode == SectionMode.Write);
                        __builder.AddComponentParameter(43, "WriteStep", WriteStep);
                        __builder.AddComponentParameter(44, "ClientName", ClientName);
                        __builder.AddComponentParameter(45, "Problem", ProblemFor(field.Key));
                        __builder.AddComponentParameter(46, "RecordId", RecordId);
                        __builder.AddComponentParameter(47, "Documents", Documents);
                        __builder.AddComponentParameter(48, "Uploaded", EventCallback.Factory.Create<FormRecordDto>(this, Uploaded));
                        __builder.AddComponentParameter(49, "SelfAnswers", SelfAnswers);
                        __builder.AddComponentParameter(50, "Recent", Recent);
                        __builder.AddComponentParameter(51, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
                        // FormField Only Learns Whether A Preview Exists, While The Quiz Run Gets
                        // The Preview Itself.
                        __builder.AddComponentParameter(52, "Preview", Preview != null);
                        __builder.AddComponentParameter(53, "Leave", Leave);
                        __builder.AddComponentParameter(54, "CashOut", CashOut);
                        // Each Change Is Tagged With This Field's Key Before Reaching The Parent;
                        // Foreach Gives Every Iteration Its Own field, So Each Lambda Keeps Its
                        // Own Key.
                        __builder.AddComponentParameter(55, "Changed", EventCallback.Factory.Create<FormValue>(this,
                            v => Changed.InvokeAsync((field.Key, v))));
                        __builder.SetKey(field.Key);
                        __builder.CloseComponent();
                    }
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new FormDefinitionBody();
    [Parameter, EditorRequired] public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();
    /// <summary>
    /// Selects The Write Flow In ModeOf; Without It Every Section Is Read Or Waiting.
    /// </summary>
    [Parameter] public bool Writing { get; set; }
    /// <summary>
    /// Step Key Being Written, Or Null When The Author Writes The Unstepped Sections.
    /// </summary>
    [Parameter] public string WriteStep { get; set; }
    /// <summary>
    /// Step Keys Already Reached; Read By ModeOf Only When Not Writing.
    /// </summary>
    [Parameter] public IReadOnlyCollection<string> Reached { get; set; } = Array.Empty<string>();
    [Parameter] public IReadOnlyList<FormProblem> Problems { get; set; } = Array.Empty<FormProblem>();
    [Parameter] public string ClientName { get; set; }
    [Parameter] public EventCallback<(string, FormValue)> Changed { get; set; }
    [Parameter] public int RecordId { get; set; }
    [Parameter] public IReadOnlyList<FormDocumentDto> Documents { get; set; } = Array.Empty<FormDocumentDto>();
    [Parameter] public EventCallback<FormRecordDto> Uploaded { get; set; }
    [Parameter] public IReadOnlyDictionary<string, FormValue> SelfAnswers { get; set; }
    [Parameter] public FormQuizStateDto Quiz { get; set; }
    [Parameter] public EventCallback Send { get; set; }
    [Parameter] public IReadOnlyDictionary<string, List<FormRecentDto>> Recent { get; set; }
    [Parameter] public EventCallback<int> OnOpen { get; set; }
    /// <summary>
    /// Switches To The Record View, Which Drops Waiting Sections And Labels Headers Through By.
    /// </summary>
    [Parameter] public bool Record { get; set; }
    [Parameter] public IReadOnlyDictionary<string, FormPartByDto> PartsBy { get; set; }
    [Parameter] public string AuthorName { get; set; }
    /// <summary>
    /// Lets Read Sections Show Answered Fields That The Form Rules Currently Hide.
    /// </summary>
    [Parameter] public bool ReadsEveryAnswer { get; set; }
    [Parameter] public FormPreview Preview { get; set; }
    [Parameter] public PfLeave Leave { get; set; }
    [Parameter] public PfCashOut CashOut { get; set; }

    private enum SectionMode
    {
        Write = 0,
        Read = 1,
        Waiting = 2,
        Hidden = 3,
    }

    private string FirstQuiz => FormQuiz.Questions(Body).FirstOrDefault()?.Key;

    /// <summary>
    /// Steps Compare By Position In Body.Steps. With Steps a, b, c And WriteStep b, Writing Is 2,
    /// So Unstepped And a Sections Are Read, b Is Written And c Is Hidden. With No WriteStep, Only
    /// Unstepped Sections Are Written And All Stepped Ones Are Hidden.
    /// </summary>
    private SectionMode ModeOf(FormSectionDef s)
    {
        int own = StepIndex(s.Step);
        if (!Writing)
        {
            if (s.Step != null && !Reached.Contains(s.Step))
                return SectionMode.Waiting;
            return SectionMode.Read;
        }
        if (WriteStep == null)
            return s.Step != null ? SectionMode.Hidden : SectionMode.Write;

        int writing = StepIndex(WriteStep);
        if (own == writing)
            return SectionMode.Write;
        return own >= writing ? SectionMode.Hidden : SectionMode.Read;
    }

    /// <summary>
    /// Gives 1 For The First Step And 0 For A Null Step. A Key Not In Body.Steps Also Gives 0,
    /// Since FindIndex Returns -1, So An Unknown Step Ranks With Unstepped Sections.
    /// </summary>
    private int StepIndex(string step)
    {
        if (step == null)
            return 0;
        return Body.Steps.FindIndex(x => x.Key == step) + 1;
    }

    /// <summary>
    /// Note Beside The Title In The Normal View; Unstepped Sections Get An Empty Note, And Only
    /// Stepped Sections Can Be Waiting.
    /// </summary>
    private string Meta(FormSectionDef s, SectionMode mode)
    {
        if (mode == SectionMode.Write)
            return s.Step == null ? "" : "You fill this part";
        if (mode == SectionMode.Waiting)
            return "Not started";
        return s.Step == null ? "" : "Filled at " + StepName(s.Step);
    }

    /// <summary>
    /// Uses The Step's Name From The Definition; A Key Missing There Shows As Itself, Except
    /// senior, Which Shows As senior review.
    /// </summary>
    private string StepName(string step)
    {
        return Body.Step(step)?.Name ?? (step == "senior" ? "senior review" : step);
    }

    /// <summary>
    /// Record-View Label. Filled Parts Are Found In PartsBy Under The Step Key, Or Under An Empty
    /// Key For The Author's Unstepped Sections, And Show Who With A Time Stamp; A Null PartsBy
    /// Counts As No Entry.
    /// </summary>
    private string By(FormSectionDef s, SectionMode mode)
    {
        if (mode == SectionMode.Write)
        {
            if (s.Step != null)
                return "Your part · writing";
            return (AuthorName ?? "The author") + " · writing";
        }
        FormPartByDto part = default;
        if (PartsBy?.TryGetValue(s.Step ?? "", out part) ?? false)
            return part.Who + " · " + FormThreadWords.Stamp(part.At);
        if (s.Step != null)
            return "Filled at " + StepName(s.Step);
        return "";
    }

    /// <summary>
    /// An Answer Counts Only When Present And Not Empty, So A Stored Empty Value Does Not Keep A
    /// Hidden Or Off Field Visible.
    /// </summary>
    private bool Answered(FormFieldDef f)
    {
        return Answers.TryGetValue(f.Key, out FormValue value) && !value.IsEmpty;
    }

    /// <summary>
    /// All Messages For The Key Are Joined With Spaces, In The Order Of Problems; Null When The
    /// Field Has None.
    /// </summary>
    private string ProblemFor(string key)
    {
        List<string> messages = Problems.Where(p => p.Field == key).Select(p => p.Message).ToList();
        return messages.Count > 0 ? string.Join(" ", messages) : null;
    }
}
