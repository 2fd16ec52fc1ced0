/*
 * Renders the per-record steps and certificate area of the training drawer, plus the panel that
 * reads many certificates at once, into a RenderTreeBuilder the caller passes in. StepsView draws
 * one marker per step from Steps(rec) and then picks its sections from shared fields. When
 * _correcting is set, it shows a course picker and date fields that write to _fixCourseId,
 * _fixStart and _fixFinish. Otherwise it shows the finish date, the certificate state, a
 * next-level prompt and a renewal prompt, with editing gated on Viewer.CanChange.
 * AttachCertificatesView shows the file pickers, a summary of the files in _attach, and the plans
 * grouped by training. Click and file handlers only change fields; the next render reads those
 * fields back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Adds nothing to rec itself. Every choice between sections below depends on rec.Stage,
    /// Viewer.CanChange and the drawer fields _correcting, _recFile, _recRead, _recDateRead,
    /// _fixStart, _fixFinish and _finDate.
    /// </summary>
    private void StepsView(RenderTreeBuilder __builder2, TrainingRecordDto rec)
    {
        // The first integer in each builder call is the frame's sequence number, which Blazor uses
        // to match frames between renders. Each call site keeps its own constant, even inside
        // loops and branches, so these numbers must not be reused or computed.
        __builder2.OpenElement(113, "div");
        __builder2.AddAttribute(114, "class", "tp-steps");
        // Each Step's state goes into the data-state attribute and its On flag becomes "1" or "0"
        // in data-on, so styling can key off attributes instead of extra classes.
        foreach (Step s in Steps(rec))
        {
            __builder2.OpenElement(115, "div");
            __builder2.AddAttribute(116, "class", "tp-step");
            __builder2.AddAttribute(117, "data-state", s.State);
            __builder2.AddAttribute(118, "data-on", s.On ? "1" : "0");
            __builder2.OpenElement(119, "b");
            // The empty <i> is emitted before the label text as a fixed marker element inside the
            // bold label.
            __builder2.AddMarkupContent(120, "<i></i>");
            __builder2.AddContent(121, s.Label);
            __builder2.CloseElement();
            __builder2.OpenElement(122, "span");
            __builder2.AddContent(123, s.Date);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        // Correction mode replaces the normal finish-date, certificate, next-level and renewal
        // sections, because each of those checks !_correcting.
        if (_correcting)
        {
            __builder2.AddMarkupContent(124, "<div class=\"dgroup\"><span>Correction</span><span></span></div>\r\n                            ");
            __builder2.AddMarkupContent(125, "<p class=\"dhint tr-wide\">For a typing slip. The stage and the certificate stay as they are.</p>\r\n                            ");
            __builder2.OpenElement(126, "div");
            __builder2.AddAttribute(127, "class", "dfield");
            __builder2.AddMarkupContent(128, "<span class=\"dlab\">Training</span>\r\n                                ");
            __builder2.OpenComponent<TrainingPick>(129);
            // The course list comes from FixCourseItems(rec). Value is _fixCourseId as text, or
            // null when no course has been chosen yet.
            __builder2.AddComponentParameter(130, "Items", (global::System.Collections.Generic.IReadOnlyList<TrainingPick.Item>)FixCourseItems(rec));
            __builder2.AddComponentParameter(131, "Value", (global::System.String)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(_fixCourseId.HasValue ? _fixCourseId.GetValueOrDefault().ToString() : null)));
            __builder2.AddComponentParameter(132, "Label", (global::System.String)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("Training")));
            __builder2.AddComponentParameter(133, "Placeholder", (global::System.String)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("Search every course")));
            // NoMatch takes a function from the search text to a message, so CourseNoMatchAll is
            // passed as a method group and not called here.
            __builder2.AddComponentParameter(134, "NoMatch", (global::System.Func<global::System.String, global::System.String>)(CourseNoMatchAll));
            // FixOnCourse is wrapped in an EventCallback that has this component as receiver, so
            // the drawer re-renders after a pick and the picker receives the new _fixCourseId
            // through Value.
            __builder2.AddComponentParameter(135, "OnPick", (global::Microsoft.AspNetCore.Components.EventCallback<global::System.String>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.String>(this, new global::System.Action<global::System.String>(FixOnCourse)))));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(136, "\r\n                            ");
            __builder2.OpenElement(137, "label");
            __builder2.AddAttribute(138, "class", "dfield half");
            __builder2.AddMarkupContent(139, "<span class=\"dlab\">Started on</span>\r\n                                ");
            // Both date fields pass Iso(Today) alongside the value. Each change is parsed with
            // Parse and written back to its field, so the typed text itself is never kept.
            __Blazor.EvtaRel.UI.Training.TrainingDrawer.TypeInference.CreateDsDateField_0(__builder2, 140, 141,
                Iso(_fixStart), 142,
                Iso(Today), 143, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this,
                    v => _fixStart = Parse(v.Value)));
            __builder2.CloseElement();
            // Only a record that is past InProgress has a finish date to correct, so an
            // in-progress record shows the start date alone in correction mode.
            if (rec.Stage != TrainingStage.InProgress)
            {
                __builder2.OpenElement(144, "label");
                __builder2.AddAttribute(145, "class", "dfield half");
                __builder2.AddMarkupContent(146, "<span class=\"dlab\">Finished on</span>\r\n                                    ");
                __Blazor.EvtaRel.UI.Training.TrainingDrawer.TypeInference.CreateDsDateField_1(__builder2, 147, 148,
                    Iso(_fixFinish), 149,
                    Iso(Today), 150, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this,
                        v => _fixFinish = Parse(v.Value)));
                __builder2.CloseElement();
            }
            // Clearing _correcting is all this button does. Nothing here resets the _fix fields,
            // so whatever was typed stays in them.
            __builder2.OpenElement(151, "button");
            __builder2.AddAttribute(152, "type", "button");
            __builder2.AddAttribute(153, "class", "dlink");
            __builder2.AddAttribute(154, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                () => _correcting = false));
            __builder2.AddContent(155, "Keep it as it was");
            __builder2.CloseElement();
        }
        // Outside correction mode, an in-progress record the viewer may change gets an editable
        // finish date bound to _finDate. Its value feeds the hint further down about attaching a
        // certificate on the date above.
        if (!_correcting && rec.Stage == TrainingStage.InProgress && Viewer.CanChange)
        {
            __builder2.OpenElement(156, "label");
            __builder2.AddAttribute(157, "class", "dfield half");
            __builder2.OpenElement(158, "span");
            __builder2.AddAttribute(159, "class", "dlabrow");
            __builder2.AddMarkupContent(160, "<span class=\"dlab\">Finished on</span>");
            // The property pattern also fails when _recRead is null. The tag therefore needs a
            // non-null _recRead with Read true and _recDateRead set. For example, Read true with
            // _recDateRead false shows no tag.
            if (_recRead is { Read: true } && _recDateRead)
            {
                __builder2.AddMarkupContent(161, "<span class=\"dtag\">Read from the certificate</span>");
            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(162, "\r\n                                ");
            __Blazor.EvtaRel.UI.Training.TrainingDrawer.TypeInference.CreateDsDateField_2(__builder2, 163, 164,
                Iso(_finDate), 165,
                Iso(Today), 166, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this,
                    v => _finDate = Parse(v.Value)));
            __builder2.CloseElement();
        }
        // The correction link appears only while no newly picked file waits in _recFile. Removing
        // that file brings the link back on the next render.
        if (!_correcting && Viewer.CanChange && _recFile == null)
        {
            __builder2.OpenElement(167, "button");
            __builder2.AddAttribute(168, "type", "button");
            __builder2.AddAttribute(169, "class", "dlink");
            __builder2.AddAttribute(170, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                () => StartCorrecting(rec)));
            __builder2.AddContent(171, "Correct the course or dates");
            __builder2.CloseElement();
        }
        // The certificate section is an if/else chain, so at most one branch renders. The order is
        // a pending picked file, then a stored certificate, then a finished record without one,
        // then an in-progress record. An in-progress record with no certificate shows nothing here
        // when the viewer cannot change it.
        if (!_correcting)
        {
            // A pending file shows its name and the RecordFileLine text. Remove only sets _recFile
            // to null and does not undo anything else the pick may have set.
            if (_recFile is { } rf)
            {
                __builder2.AddMarkupContent(172, "<div class=\"dgroup\"><span>Certificate</span><span></span></div>\r\n                            ");
                __builder2.OpenElement(173, "div");
                __builder2.AddAttribute(174, "class", "tr-file");
                __builder2.OpenElement(175, "span");
                __builder2.AddAttribute(176, "class", "tr-file-t");
                __builder2.OpenElement(177, "span");
                __builder2.AddAttribute(178, "class", "tr-file-n");
                __builder2.AddContent(179, rf.Name);
                __builder2.CloseElement();
                __builder2.OpenElement(180, "span");
                __builder2.AddAttribute(181, "class", "dhint");
                __builder2.AddContent(182, RecordFileLine);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(183, "\r\n                                ");
                __builder2.OpenElement(184, "button");
                __builder2.AddAttribute(185, "type", "button");
                __builder2.AddAttribute(186, "class", "dlink");
                __builder2.AddAttribute(187, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => _recFile = null));
                __builder2.AddContent(188, "Remove");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else if (rec.CertificateId is { } file)
            {
                __builder2.AddMarkupContent(189, "<div class=\"dgroup\"><span>Certificate</span><span></span></div>\r\n                            ");
                __builder2.OpenElement(190, "div");
                __builder2.AddAttribute(191, "class", "tr-file");
                __builder2.OpenElement(192, "span");
                __builder2.AddAttribute(193, "class", "tr-file-t");
                __builder2.OpenElement(194, "span");
                __builder2.AddAttribute(195, "class", "tr-file-n");
                __builder2.AddContent(196, rec.CertificateName ?? "Certificate");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(197, "<span class=\"dhint\">On file</span>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(198, "\r\n                                ");
                __builder2.OpenElement(199, "button");
                __builder2.AddAttribute(200, "type", "button");
                __builder2.AddAttribute(201, "class", "dlink");
                __builder2.AddAttribute(202, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => OpenCertificateAsync(file)));
                __builder2.AddContent(203, "Open");
                __builder2.CloseElement();
                // Replace is a label that wraps an InputFile, so clicking the text opens the file
                // chooser. It feeds the same PickRecordFileAsync handler as the two attach
                // branches below.
                if (Viewer.CanChange)
                {
                    __builder2.OpenElement(204, "label");
                    __builder2.AddAttribute(205, "class", "dlink tr-pick");
                    __builder2.AddContent(206, "Replace");
                    __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(207);
                    __builder2.AddComponentParameter(208, "OnChange", (global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,
                        PickRecordFileAsync))));
                    // The accept filter allows .pdf files and any image MIME type. This applies
                    // only to the browser's chooser and does not check the file's content.
                    __builder2.AddComponentParameter(209, "accept", ".pdf,image/*");
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
            else if (rec.Stage != TrainingStage.InProgress && Viewer.CanChange)
            {
                __builder2.AddMarkupContent(210, "<div class=\"dgroup\"><span>Certificate</span><span></span></div>\r\n                            ");
                __builder2.OpenElement(211, "div");
                __builder2.AddAttribute(212, "class", "tr-drop");
                __builder2.AddMarkupContent(213, "<span class=\"tr-drop-t\">Drop the certificate to attach it</span>\r\n                                ");
                __builder2.AddMarkupContent(214, "<span class=\"dhint\">PDF or a photo</span>\r\n                                ");
                __builder2.OpenElement(215, "label");
                __builder2.AddAttribute(216, "class", "tr-choose");
                __builder2.AddContent(217, "Choose a file");
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(218);
                __builder2.AddComponentParameter(219, "OnChange", (global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,
                    PickRecordFileAsync))));
                __builder2.AddComponentParameter(220, "accept", ".pdf,image/*");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else if (rec.Stage == TrainingStage.InProgress && Viewer.CanChange)
            {
                __builder2.AddMarkupContent(221, "<p class=\"dhint tr-wide\">The certificate can be attached here once it is finished, or now: attaching it marks the training complete on the date above.</p>\r\n                            ");
                __builder2.OpenElement(222, "label");
                __builder2.AddAttribute(223, "class", "dlink tr-pick");
                __builder2.AddContent(224, "Attach the certificate");
                __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(225);
                __builder2.AddComponentParameter(226, "OnChange", (global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,
                    PickRecordFileAsync))));
                __builder2.AddComponentParameter(227, "accept", ".pdf,image/*");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
        }
        // The next-level prompt needs change rights and is hidden during correction.
        if (!_correcting && Viewer.CanChange)
        {
            // Only this person's records are passed, filtered by UserId, together with all
            // Courses. NextLevel returns a nullable pair whose first item carries the level and
            // whose second item is a record.
            var next = TrainingWords.NextLevel(Records.Where(x => x.UserId == rec.UserId), Courses);
            if (next is { })
            {
                // The prompt renders only on the record that NextLevel paired with the level. If a
                // person has three records and NextLevel returns the second, only that record's
                // drawer offers Record Level.
                if (next.Value.Item2.Id == rec.Id)
                {
                    __builder2.OpenElement(228, "div");
                    __builder2.AddAttribute(229, "class", "dgroup");
                    __builder2.OpenElement(230, "span");
                    __builder2.AddContent(231, "Level ");
                    __builder2.AddContent(232, next.Value.Item1.Level);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(233, "<span></span>");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(234, "\r\n                            ");
                    __builder2.OpenElement(235, "div");
                    __builder2.AddAttribute(236, "class", "tr-drop");
                    __builder2.OpenElement(237, "span");
                    __builder2.AddAttribute(238, "class", "tr-drop-t");
                    __builder2.AddContent(239, "Record Level ");
                    __builder2.AddContent(240, next.Value.Item1.Level);
                    __builder2.AddContent(241, " for ");
                    __builder2.AddContent(242, rec.PersonName);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(243, "\r\n                                ");
                    __builder2.AddMarkupContent(244, "<span class=\"dhint\">Finished, with the certificate if it has come in, or started.</span>\r\n                                ");
                    __builder2.OpenElement(245, "button");
                    __builder2.AddAttribute(246, "type", "button");
                    __builder2.AddAttribute(247, "class", "tr-choose");
                    __builder2.AddAttribute(248, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => RecordNext(complete: true)));
                    __builder2.AddContent(249, "Record it finished");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(250, "\r\n                                ");
                    __builder2.OpenElement(251, "button");
                    __builder2.AddAttribute(252, "type", "button");
                    __builder2.AddAttribute(253, "class", "dlink");
                    __builder2.AddAttribute(254, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => RecordNext(complete: false)));
                    __builder2.AddContent(255, "Record that it has started");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
        }
        // The pattern binds cid only when the record is Completed and has a CourseId, and binds
        // done only when CourseOf(cid) is active. A course with a null Type, or with ValidMonths
        // of 0 or less, never offers a renewal.
        if (!_correcting && Viewer.CanChange && rec is { Stage: TrainingStage.Completed, CourseId: { } cid } && CourseOf(cid) is { IsActive: true } done && done.Type != null && done.ValidMonths > 0)
        {
            // If Existing returns null, ?.Id is null and the comparison is false. The renewal
            // section therefore shows only when Existing picks out this very record for that
            // person and course.
            var provided = Existing(rec.UserId, cid)?.Id == rec.Id;
            if (provided)
            {
                __builder2.AddMarkupContent(256, "<div class=\"dgroup\"><span>Renewal</span><span></span></div>\r\n                            ");
                __builder2.OpenElement(257, "div");
                __builder2.AddAttribute(258, "class", "tr-drop");
                __builder2.OpenElement(259, "span");
                __builder2.AddAttribute(260, "class", "tr-drop-t");
                __builder2.AddContent(261, "Has ");
                __builder2.AddContent(262, rec.PersonName);
                __builder2.AddContent(263, " done it again?");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(264, "\r\n                                ");
                __builder2.AddMarkupContent(265, "<span class=\"dhint\">A renewal is a new record. This one stays on file and reads Replaced once the renewal is complete.</span>\r\n                                ");
                __builder2.OpenElement(266, "button");
                __builder2.AddAttribute(267, "type", "button");
                __builder2.AddAttribute(268, "class", "tr-choose");
                __builder2.AddAttribute(269, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => StartFor(rec, cid, record: true)));
                __builder2.AddContent(270, "Record the renewal");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }
    }

    /// <summary>
    /// Renders the bulk attach panel. It reads _attach for the summary line and uses plans only for
    /// the grouped rows at the end.
    /// </summary>
    private void AttachCertificatesView(RenderTreeBuilder __builder2, List<AttachPlan> plans)
    {
        // This InputFile is always rendered, whether or not files are already loaded. It is hidden
        // with display:none and removed from the tab order and the accessibility tree through
        // tabindex -1 and aria-hidden.
        __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(275);
        __builder2.AddComponentParameter(276, "style", "display:none");
        __builder2.AddComponentParameter(277, "OnChange", (global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,
            PickAttachFilesAsync))));
        // multiple lets one pick deliver several files to PickAttachFilesAsync. The visible picker
        // in the empty state uses the same handler and the same settings.
        __builder2.AddComponentParameter(278, "multiple", true);
        __builder2.AddComponentParameter(279, "accept", ".pdf,image/*");
        __builder2.AddComponentParameter(280, "aria-hidden", "true");
        __builder2.AddComponentParameter(281, "tabindex", "-1");
        __builder2.CloseComponent();
        // Once any file has been read into _attach, the drop area is replaced by a count line. For
        // example, with three entries it shows Certificates(3) followed by " read".
        if (_attach.Count > 0)
        {
            __builder2.OpenElement(282, "div");
            __builder2.AddAttribute(283, "class", "tr-file");
            __builder2.OpenElement(284, "span");
            __builder2.AddAttribute(285, "class", "tr-file-t");
            __builder2.OpenElement(286, "span");
            __builder2.AddAttribute(287, "class", "tr-file-n");
            __builder2.AddContent(288, Certificates(_attach.Count));
            __builder2.AddContent(289, " read");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(290, "<span class=\"dhint\">The person, the training and the date are read from each. Check them before you save.</span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(291, "\r\n                                ");
            __builder2.OpenElement(292, "button");
            __builder2.AddAttribute(293, "type", "button");
            __builder2.AddAttribute(294, "class", "dlink");
            // StartAgain is passed as a method group and runs with this component as receiver, so
            // the panel re-renders once it returns.
            __builder2.AddAttribute(295, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                StartAgain));
            __builder2.AddContent(296, "Start again");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        else
        {
            // With _attach empty, a drop area with a visible multi-file chooser is shown instead
            // of the summary.
            __builder2.OpenElement(297, "div");
            __builder2.AddAttribute(298, "class", "tr-drop");
            __builder2.AddMarkupContent(299, "<span class=\"tr-drop-t\">Drop the certificates to read them</span>\r\n                                ");
            __builder2.AddMarkupContent(300, "<span class=\"dhint\">As many as have come in. PDF or a photo.</span>\r\n                                ");
            __builder2.OpenElement(301, "label");
            __builder2.AddAttribute(302, "class", "tr-choose");
            __builder2.AddContent(303, "Choose files");
            __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(304);
            __builder2.AddComponentParameter(305, "OnChange", (global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,
                PickAttachFilesAsync))));
            __builder2.AddComponentParameter(306, "multiple", true);
            __builder2.AddComponentParameter(307, "accept", ".pdf,image/*");
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        // Whatever ProviderList() returns is added in both states, between the picker area and the
        // groups.
        __builder2.AddContent(308, ProviderList());
        // AttachGroups(plans) yields pairs of training text and group. Each group gets a header
        // with the training and AttachTally(group), followed by its FileRows. When there are no
        // groups, nothing is rendered after the provider list.
        foreach (var (training, group) in AttachGroups(plans))
        {
            __builder2.OpenElement(309, "div");
            __builder2.AddAttribute(310, "class", "dgroup");
            __builder2.OpenElement(311, "span");
            __builder2.AddContent(312, training);
            __builder2.CloseElement();
            __builder2.OpenElement(313, "span");
            __builder2.AddContent(314, AttachTally(group));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddContent(315, FileRows(group));
        }
    }
}
