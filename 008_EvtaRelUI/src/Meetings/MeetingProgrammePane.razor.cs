using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Meetings;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings
{
    /// <summary>
    /// The specification (programme) of a governance meeting. The convener builds the
    /// run-sheet: agenda items plus any questions taken as part of the meeting, and each
    /// decision recorded against them; the rest of the meeting's records then sit with the
    /// item they belong to.
    /// </summary>
    /// <remarks>
    /// The list is part of the meeting's programme document, so it reads through the freshness
    /// seam (<see cref="FreshnessSource"/>) and re-reads when the document is stale on the
    /// server.
    /// </remarks>
    public partial class MeetingProgrammePane : ComponentBase, IDisposable
    {
        private ItemForm _form;
        private int? _back;
        private bool _adding;
        private bool _menu;
        private bool _busy;
        private bool _deletingItem;
        private bool _keeping;
        private string _bad;
        private string _problem;
        private string _bankProblem;
        private string _newBankName;
        private List<MeetingQuestionDto> _questions = new();
        private MeetingQuestionDto _question;
        private List<MeetingQuestionBankDto> _banks = new();
        private MeetingQuestionBankDto _bank;
        private List<MeetingQuestionDto> _bankQuestions = new();
        private FreshnessSource _freshnessSource;
        /// <summary>
        /// Disposing this ends tracking of the programme document, so it belongs in Dispose along
        /// with releasing the freshness source.
        /// </summary>
        private IDisposable _tracked;

        // Decision capture. _deciding is the question awaiting its Decided-on date; _after
        // names the item whose record is being added right now.
        private int? _deciding;
        /// <summary>
        /// Null when no record is being added.
        /// </summary>
        private int? _after;
        private string _decideNote;

        // Text entry.
        private ElementReference _boxField;
        /// <summary>
        /// This JavaScript module reference belongs to the pane and is held across renders, so it
        /// has to be released when the pane goes away.
        /// </summary>
        private IJSObjectReference _caret;

        // Agenda item picture.
        private bool _picking;
        private bool _importing;
        private string _pictureProblem;
        private string _importProblem;
        private MeetingImportResultDto _imported;
        /// <summary>
        /// Upper limit on an imported slide deck's size, 60 MiB, which is 62,914,560 bytes; the
        /// long literal keeps the multiplication out of int arithmetic.
        /// </summary>
        private const long MaxDeckBytes = 60L * 1024 * 1024;

        private int? _justAdded;

        // Reordering by dragging a row.
        private int? _dragging;
        /// <summary>
        /// Stays null unless a drag is in progress; both it and _dragging should be cleared when
        /// the drop completes or is cancelled.
        /// </summary>
        private int? _dropTarget;
    }
}
