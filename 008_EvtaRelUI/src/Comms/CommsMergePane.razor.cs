using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using QRCoder;

namespace EvtaRel.UI.Comms;

/// <summary>
/// The letter-aware mail-merge pane - the client-merge experience.
/// A letter opens it to a group: that group's people fill the grid
/// and the merge reads this letter's letterhead on its own. Open the
/// pane alone instead and it asks which group to draft - or offers to
/// start a new one.
/// <para>
/// The names in the left column are what this letter addresses - a
/// whole group's members, or a chosen subset - and every row shows
/// the person's own address. A ticked name is one the send keeps: the
/// letter goes down the ticked people in order, and the send shelters
/// them until it is confirmed. Every action has an always-visible
/// button too.
/// </para>
/// <para>
/// The middle pane is where the group is built: its details (name,
/// merge code, notes...) and its members - search by any part of a
/// person, pick one, and the group gets that member. The right pane
/// is where letters are held for that group: one list per person -
/// primary first, then the others - and as many letters as any side
/// wants. Picking a person fills the left pane's grid and opens the
/// merge.
/// </para>
/// </summary>
public partial class CommsMergePane : ComponentBase, IDisposable
{
    /// <summary>The source of freshness notices this pane follows.</summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>The source-list column that tells a search code from a group code.</summary>
    private const string TypeColumn = "type";

    /// <summary>The draft's current letterhead, read through so it
    /// follows the letter's settings sheet live.</summary>
    private Raldalio.Application.DTOs.Comms.CommsLetterheadDto? _head;

    /// <summary>The draft's current signature, read through likewise.</summary>
    private Raldalio.Application.DTOs.Comms.CommsSignatureDto? _signature;

    /// <summary>
    /// The letter these people were merged under - the only letter
    /// whose Send can be confirmed here. Set with the delivery; a
    /// different letter's Send re-merges this panel under that
    /// letter's letterhead instead of sending.
    /// </summary>
    private int? _letterId;

    /// <summary>The serial of the client delivery the primary column
    /// currently shows - stale deliveries are ignored.</summary>
    private int _appliedSerial;

    /// <summary>
    /// The key the sample fill was spent on, or null when it wasn't.
    /// </summary>
    private string? _sampleKey;

    /// <summary>
    /// The beside tab's current key, or null.
    /// </summary>
    private string? _currentKey;

    /// <summary>True once a click, key or field through the pane ran.</summary>
    private bool _ticksTouched;

    /// <summary>True while a send is in flight - a real delivery, the
    /// nil draft preview, or a sample run - and its buttons hold still.</summary>
    private bool _sending;

    /// <summary>What the last send stopped on, when it stopped on something
    /// the panel can say - no letter, or a deliver the channel refuses
    /// outright.</summary>
    private string? _failure;

    /// <summary>The refusing channel's own words for the last real
    /// send's per-person refuses, or null when there were none.</summary>
    private string? _sendProblem;

    /// <summary>What the last real send said, and the channel it said
    /// it as. Null before the first send.</summary>
    private Raldalio.Application.DTOs.Comms.CommsSendResultDto? _done;
    /// <summary>
    /// The channel the last real send's result in _done came through, kept so the outcome can be
    /// shown against that channel. It only has meaning while _done is non-null. Before the first
    /// send it holds the enum's default value, which is not a channel any send actually used.
    /// </summary>
    private Raldalio.Core.Comms.CommsChannel _doneChannel;

    /// <summary>The sources grid - named-column selection and the send
    /// set live here.</summary>
    private DsDataGrid<CommsPersonDto>? _grid;

    /// <summary>The group the grid is merging under - the pinned group
    /// on a pinned host, the standing group on the palette path.</summary>
    private CommsGroupDto? _source;

    /// <summary>The serial of the client delivery currently applied so
    /// stale async deliveries can be ignored.</summary>
    private int _sourceSerial;

    /// <summary>Fetch counter; incremented per refresh so spinners and stale results stay correct.</summary>
    private int _version;

    /// <summary>
    /// The view-user's check state - the latched bulk intent plus
    /// every per-person exception from the last bulk or tick. How
    /// the two checkboxes read and every ticked count or check
    /// helper derive from this, never a stored per-person flag.
    /// </summary>
    private (int Version, CheckState State)? _check;

    /// <summary>The live-change hook this view watches - disposed
    /// when the view pins to another pane.</summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Records that this pane has been disposed, to go with its IDisposable contract. Async
    /// deliveries here are matched by serials (_appliedSerial, _sourceSerial, _version), and any of
    /// them can finish after disposal. Work that resumes late should check this flag before
    /// touching state or asking for a render.
    /// </summary>
    private bool _disposed;

    /// <summary>The people one click away.</summary>
    private List<CommsPersonDto>? _pickable;

    /// <summary>The plan the merge is asking to confirm, or no plan at
    /// all when the dialog is closed.</summary>
    private CommsPlan? _confirm;

    /// <summary>True when a send was parked to resume when the draft
    /// is saved.</summary>
    private bool _later;

    /// <summary>True while the pane's test send is in flight.</summary>
    private bool _testing;

    /// <summary>True once the test send is asking Outlook about
    /// programmatic access.</summary>
    private bool _stopping;

    /// <summary>True once the look put Outlook to the front.</summary>
    private bool _outlookChosen;

    /// <summary>The person the pane's test card goes to.</summary>
    private Raldalio.Application.DTOs.Comms.CommsPersonDto? _outlookTest;

    /// <summary>True when Outlook is the test-send channel.</summary>
    private bool _outlook;

    /// <summary>True while that resolve is running, so the look is
    /// not offered under a first check that has not come back yet.</summary>
    private bool _checkingOutlook;

    /// <summary>True when the merge came to the pane down the stop's
    /// own way rather than by the open's first resolve.</summary>
    private bool _outlookStop;

    /// <summary>Outlook's own account - the folder the letter is
    /// checked against.</summary>
    private string? _outlookAccount;

    /// <summary>The channel's own standing line - why the one in play
    /// cannot carry a letter, or what it says instead - drawn under
    /// the preview and the ticks. Null when the channel carries.</summary>
    private string? _outlookLine;

    /// <summary>The test send's outcome, drawn where a real send's is
    /// so the channel's answer is not taken for the merge's.</summary>
    private string? _testLine;

    /// <summary>The group's standing stop outcome, drawn where the
    /// pane's own are so it is not taken for a send failure either.</summary>
    private string? _stopLine;

    /// <summary>What the last open stopped on - an unread filter, or a
    /// store read that failed - under the hint, in its own words.</summary>
    private string? _groupsFailure;

    /// <summary>What the last open's group autosave refused, when it
    /// refused with something the panel can say.</summary>
    private string? _groupProblem;

    /// <summary>The picked group's people - the second pane's grid.</summary>
    private CommsGroupPeopleDto? _groupPeople;

    /// <summary>
    /// True while the palette's group behind is loading.
    /// </summary>
    private bool _groupBusy;

    /// <summary>The group-people delivery already applied.</summary>
    private int _appliedGroupSerial;

    /// <summary>The serial of the groups delivery already applied.</summary>
    private int _appliedGroupsVersion;

    /// <summary>The serial of the letters delivery already applied.</summary>
    private int _appliedLettersVersion;

    /// <summary>
    /// Whether the standing group's names ride the primary column.
    /// Null until a settle answers.
    /// </summary>
    private bool? _primaryGetsClientsLetter;

    /// <summary>The grid's column checkboxes.</summary>
    private GridFilterSet _filters = GridFilterSet.None;

    /// <summary>The pane's own add - a new group named in this box,
    /// saved, and made the pane's source.</summary>
    private string _naming = string.Empty;

    /// <summary>What the last group save outcome said.</summary>
    private string? _saveMode;

    /// <summary>The group save's own refusal.</summary>
    private string? _saveProblem;

    /// <summary>
    /// The add box's element.
    /// </summary>
    private ElementReference _nameBox;

    /// <summary>The add box's focus waiting on the render that shows
    /// it.</summary>
    private bool _focusName;
}
