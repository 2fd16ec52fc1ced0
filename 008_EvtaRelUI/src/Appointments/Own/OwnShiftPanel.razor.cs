/*
 * Shows one own shift in a modal side drawer and lets the reader cancel it, hand off to an edit
 * slide or close it. Each new Request resets the drawer, registers once with the cascaded
 * freshness tracker so a later refresh reads the shift again, and then reads the shift through the
 * API client. Parameter changes and reads share a sequence counter, and a read answered for an
 * earlier request drops its result instead of overwriting the current one. Cancelling goes through
 * a confirm step in the footer. OnChanged is raised after every accepted cancel, and OnClose only
 * when nothing was skipped.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// The owned half of the day's panel. A normal job is somebody else's
/// diary, but an own shift is the organisation's page, so the same panel
/// opens on it instead of asking the reader to learn one for each.
///
/// <para>The client is injected. Whether the shift <em>can</em> be changed
/// comes with the shift itself: the server would refuse a changed shift all
/// the same, and the panel only withholds the buttons.</para>
///
/// <para><see cref="OwnShiftPanel" /> raises <see cref="OnSlide" /> for Edit
/// and leaves the booking slide to the host.</para>
/// </summary>
public class OwnShiftPanel : ComponentBase, IDisposable
{
	/// <summary>
	/// Null means the drawer is closed. A value that differs, by ==, from the last one handled
	/// starts a fresh read.
	/// </summary>
	[Parameter]
	public OwnShiftSlide? Request { get; set; }

	/// <summary>
	/// Raised by the scrim, the ✕, Escape and the Close buttons, which are all ignored while a
	/// cancel is in flight. A cancel that skipped nothing also raises it.
	/// </summary>
	[Parameter]
	public EventCallback OnClose { get; set; }

	/// <summary>
	/// Raised after every cancel the server accepted, before the panel decides whether to close or
	/// stay open.
	/// </summary>
	[Parameter]
	public EventCallback OnChanged { get; set; }

	/// <summary>
	/// Only EditAsync raises it. It passes an OwnBookSlide with the shift's client id and id, and
	/// its last two arguments null.
	/// </summary>
	[Parameter]
	public EventCallback<RosterSlide> OnSlide { get; set; }

	/// <summary>
	/// Open follows Request alone, so the drawer is open while _shift is still null during the
	/// read.
	/// </summary>
	private bool IsOpen => Request != null;

	/// <summary>
	/// The dialog's accessible name, with the contractor once the shift is read.
	/// </summary>
	private string Title => "Own shift" + (_shift != null ? " · " + _shift.ContractorName : "");

	[Inject]
	private IRaldalioApiClient Api { get; set; } = null!;

	/// <summary>
	/// May be absent. Then nothing reads the shift again on a refresh, and the null-conditional
	/// calls on _freshnessSource do nothing.
	/// </summary>
	[CascadingParameter]
	public FreshnessTracker? Freshness { get; set; }

	/// <summary>
	/// The registration handle is made on the first non-null Request and reused by ??= for later
	/// ones. It is disposed when Request turns null or the component is disposed.
	/// </summary>
	private FreshnessSource? _freshnessSource;

	/// <summary>
	/// Prefix for the ids the sections' headings label them by, so a second
	/// panel never shares one.
	/// </summary>
	private readonly string _id = "osp" + Guid.NewGuid().ToString("N")[..6];

	/// <inheritdoc />
	public void Dispose()
	{
		_freshnessSource?.Dispose();
	}

	/// <summary>
	/// The last Request handled, so a re-render with the same one does not read it again.
	/// </summary>
	private OwnShiftSlide? _for;
	/// <summary>
	/// Bumped for each new Request and captured by every read, so a late answer for an earlier
	/// request is thrown away.
	/// </summary>
	private int _seq;

	/// <summary>
	/// Target of the focus move when the drawer opens.
	/// </summary>
	private ElementReference _panel;
	/// <summary>
	/// Holds the open state of the previous render, so focus moves only when the drawer goes from
	/// closed to open.
	/// </summary>
	private bool _wasOpen;
	/// <summary>
	/// True while a cancel request is in flight. It blocks every close path and a second cancel.
	/// </summary>
	private bool _busy;
	/// <summary>
	/// True while the confirm step is shown in place of the Cancel and Edit buttons.
	/// </summary>
	private bool _cancelling;
	/// <summary>
	/// Bound to the later-repeats checkbox and sent as AndLater. It is reset for each new request.
	/// </summary>
	private bool _andLater;

	/// <summary>
	/// Null while reading, and after a read that found nothing.
	/// </summary>
	private OwnShiftDetailDto? _shift;
	/// <summary>
	/// Shown as the footer alert. In the body it also turns the reading status blank.
	/// </summary>
	private string? _failure;

	/// <summary>
	/// What a cancel had to leave out, shown until the panel is closed.
	/// </summary>
	private string? _leftOut;
	/// <summary>
	/// The Close button drawn after a partial cancel. _focusClose asks the next OnAfterRenderAsync
	/// to focus it once.
	/// </summary>
	private ElementReference _close;
	private bool _focusClose;

	/// <summary>
	/// Sequence numbers continue across BuildHead (16–37), BuildBody (39–143) and BuildFoot
	/// (145–193). This keeps each call site's number unique and constant, as the render tree diff
	/// needs, so a new element must take numbers unused elsewhere.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "dwrap");
		// The wrapper and aside are always rendered, so opening and closing the drawer flips
		// data-open and inert instead of adding or removing it.
		builder.AddAttribute(2, "data-open", IsOpen ? "1" : "0");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "dscrim");
		builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
		builder.CloseElement();
		builder.AddMarkupContent(6, "\n    ");

		builder.OpenElement(7, "aside");
		builder.AddAttribute(8, "class", "drw");
		builder.AddAttribute(9, "role", "dialog");
		builder.AddAttribute(10, "aria-modal", "true");
		builder.AddAttribute(11, "aria-label", Title);
		builder.AddAttribute(12, "tabindex", "-1");
		builder.AddAttribute(13, "inert", !IsOpen);
		builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeydownAsync));
		// Captured for the focus move in OnAfterRenderAsync.
		builder.AddElementReferenceCapture(15, value => _panel = value);

		// With no request the aside stays empty.
		if (Request != null)
		{
			BuildHead(builder);
			builder.AddMarkupContent(38, "\n            ");
			BuildBody(builder);
			builder.AddMarkupContent(144, "\n            ");
			BuildFoot(builder);
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	private void BuildHead(RenderTreeBuilder builder)
	{
		builder.OpenElement(16, "div");
		builder.AddAttribute(17, "class", "dhead");

		builder.OpenElement(18, "span");
		builder.AddAttribute(19, "class", "dhead-t");
		builder.OpenElement(20, "span");
		builder.AddAttribute(21, "class", "dhead-k");
		// Until the shift is read, the header shows a generic kind and an empty name.
		builder.AddContent(22, _shift?.TypeName ?? "Own shift");
		builder.CloseElement();
		builder.AddMarkupContent(23, "\n                    ");
		builder.OpenElement(24, "span");
		builder.AddAttribute(25, "class", "dhead-n");
		builder.AddContent(26, _shift?.ContractorName ?? "");
		builder.CloseElement();
		if (_shift is { } shift)
		{
			builder.OpenElement(27, "span");
			builder.AddAttribute(28, "class", "dhead-s");
			builder.AddContent(29, OwnRosterWords.When(shift.Start, shift.End));
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(30, "\n                ");

		builder.OpenElement(31, "button");
		builder.AddAttribute(32, "type", "button");
		builder.AddAttribute(33, "class", "dhead-x");
		builder.AddAttribute(34, "aria-label", "Close");
		builder.AddAttribute(35, "title", "Close");
		builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
		builder.AddMarkupContent(37, "✕");
		builder.CloseElement();

		builder.CloseElement();
	}

	private void BuildBody(RenderTreeBuilder builder)
	{
		builder.OpenElement(39, "div");
		builder.AddAttribute(40, "class", "dbody abk");

		// A failed read also leaves _shift null. The status then goes blank, because the message
		// itself appears in the footer.
		if (_shift is not { } shift)
		{
			builder.OpenElement(41, "span");
			builder.AddAttribute(42, "class", "abk-k");
			builder.AddAttribute(43, "role", "status");
			builder.AddContent(44, _failure == null ? "Reading the shift…" : "");
			builder.CloseElement();
		}
		else
		{
			// Cost
			builder.OpenElement(45, "section");
			builder.AddAttribute(46, "class", "abk-cd");
			builder.AddAttribute(47, "aria-labelledby", _id + "-cost");
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "abk-cdh");
			builder.OpenElement(50, "h3");
			builder.AddAttribute(51, "class", "abk-cdt");
			builder.AddAttribute(52, "id", _id + "-cost");
			builder.AddContent(53, "Cost");
			builder.CloseElement();
			// The tag reads warn while the invoice state is Issued, and ok for any other state.
			if (shift.InvoiceNumber is { } invoice)
			{
				builder.OpenElement(54, "span");
				builder.AddAttribute(55, "class", "abk-tag");
				builder.AddAttribute(56, "data-t", shift.InvoiceState == OwnInvoiceState.Issued ? "warn" : "ok");
				builder.AddContent(57, invoice);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(58, "\n                        ");
			builder.OpenElement(59, "div");
			builder.AddAttribute(60, "class", "abk-cdb");
			builder.OpenElement(61, "span");
			builder.AddAttribute(62, "class", "abk-k");
			builder.AddContent(63, OwnRosterWords.Hours(shift.Hours));
			builder.AddContent(64, " at ");
			// Rate is optional. Cost is shown as the server gave it, not worked out here from
			// hours and rate.
			builder.AddContent(65, shift.Rate is { } rate ? OwnRosterWords.Money(rate) + " an hour" : "no rate yet");
			builder.CloseElement();
			builder.AddMarkupContent(66, "\n                            ");
			builder.OpenElement(67, "span");
			builder.AddAttribute(68, "class", "abk-cds");
			builder.AddContent(69, OwnRosterWords.Money(shift.Cost));
			builder.CloseElement();
			if (shift.ServiceType is { } service)
			{
				builder.OpenElement(70, "span");
				builder.AddAttribute(71, "class", "abk-k");
				builder.AddContent(72, "From ");
				builder.AddContent(73, service);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(74, "\n                    ");

			// Shift
			builder.OpenElement(75, "section");
			builder.AddAttribute(76, "class", "abk-cd");
			builder.AddAttribute(77, "aria-labelledby", _id + "-shift");
			builder.OpenElement(78, "div");
			builder.AddAttribute(79, "class", "abk-cdh");
			builder.OpenElement(80, "h3");
			builder.AddAttribute(81, "class", "abk-cdt");
			builder.AddAttribute(82, "id", _id + "-shift");
			builder.AddContent(83, "Shift");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(84, "\n                        ");
			builder.OpenElement(85, "div");
			builder.AddAttribute(86, "class", "abk-cdb");
			builder.OpenElement(87, "span");
			builder.AddAttribute(88, "class", "abk-k");
			builder.AddContent(89, shift.ContractorName);
			builder.AddContent(90, ", ");
			// Lower-cased because it sits mid-sentence after the contractor's name.
			builder.AddContent(91, shift.TypeName.ToLowerInvariant());
			builder.CloseElement();
			builder.AddMarkupContent(92, "\n                            ");
			builder.OpenElement(93, "span");
			builder.AddAttribute(94, "class", "abk-k");
			builder.AddContent(95, OwnRosterWords.When(shift.Start, shift.End));
			builder.CloseElement();
			// Prefers the place name and falls back to the address. When both are null, no line is
			// drawn.
			if ((shift.PlaceName ?? shift.PlaceAddress) is { } place)
			{
				builder.OpenElement(96, "span");
				builder.AddAttribute(97, "class", "abk-k");
				builder.AddContent(98, "At ");
				builder.AddContent(99, place);
				builder.CloseElement();
			}
			// A null or empty result from Repeats hides the whole line, the later-repeats count
			// included.
			var repeats = OwnRosterWords.Repeats(shift.RepeatEvery);
			if (!string.IsNullOrEmpty(repeats))
			{
				builder.OpenElement(100, "span");
				builder.AddAttribute(101, "class", "abk-k");
				builder.AddContent(102, repeats);
				// With LaterRepeats 3 the line ends ", 3 more after this one". With 0 nothing is
				// added.
				builder.AddContent(103, shift.LaterRepeats > 0 ? $", {shift.LaterRepeats} more after this one" : "");
				builder.CloseElement();
			}
			if (!string.IsNullOrWhiteSpace(shift.Notes))
			{
				builder.OpenElement(104, "p");
				builder.AddAttribute(105, "class", "dnote");
				builder.AddAttribute(106, "role", "note");
				builder.AddContent(107, shift.Notes);
				builder.CloseElement();
			}
			if (shift.CreatedByName is { } bookedBy)
			{
				builder.OpenElement(108, "span");
				builder.AddAttribute(109, "class", "abk-k");
				builder.AddContent(110, "Booked by ");
				builder.AddContent(111, bookedBy);
				builder.AddContent(112, " on ");
				builder.AddContent(113, OwnRosterWords.Day(shift.CreatedAt));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			// Held is shown as a warning note whenever it is set, whether or not the shift can be
			// changed.
			if (shift.Held is { } held)
			{
				builder.OpenElement(114, "p");
				builder.AddAttribute(115, "class", "dnote");
				builder.AddAttribute(116, "data-tone", "warn");
				builder.AddAttribute(117, "role", "note");
				builder.AddContent(118, held);
				builder.CloseElement();
			}

			// The checkbox below appears only when later repeats exist. For a single shift,
			// _andLater therefore stays false from the reset.
			if (_cancelling)
			{
				builder.OpenElement(119, "section");
				builder.AddAttribute(120, "class", "abk-cd");
				builder.AddAttribute(121, "aria-labelledby", _id + "-cancel");
				builder.OpenElement(122, "div");
				builder.AddAttribute(123, "class", "abk-cdh");
				builder.OpenElement(124, "h3");
				builder.AddAttribute(125, "class", "abk-cdt");
				builder.AddAttribute(126, "id", _id + "-cancel");
				builder.AddContent(127, "Cancel shift");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(128, "\n                            ");
				builder.OpenElement(129, "div");
				builder.AddAttribute(130, "class", "abk-cdb");
				builder.AddMarkupContent(131, "<span class=\"abk-k\">The contractor is no longer booked for it, and it is not invoiced.</span>");
				if (shift.LaterRepeats > 0)
				{
					builder.OpenElement(132, "label");
					builder.AddAttribute(133, "class", "abk-fr");
					builder.OpenElement(134, "input");
					builder.AddAttribute(135, "type", "checkbox");
					builder.AddAttribute(136, "checked", _andLater);
					// Only a boolean true sets the flag. Any other value clears it.
					builder.AddAttribute(137, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _andLater = e.Value is true; }));
					builder.CloseElement();
					builder.AddMarkupContent(138, "\n                                        ");
					builder.OpenElement(139, "span");
					builder.AddAttribute(140, "class", "abk-k");
					builder.AddContent(141, "Cancel the ");
					// 1 reads "later shift", and 4 reads "4 later shifts".
					builder.AddContent(142, shift.LaterRepeats == 1 ? "later shift" : $"{shift.LaterRepeats} later shifts");
					builder.AddContent(143, " of this booking too");
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		builder.CloseElement();
	}

	private void BuildFoot(RenderTreeBuilder builder)
	{
		builder.OpenElement(145, "div");
		builder.AddAttribute(146, "class", "dfoot");

		if (_failure is { } failure)
		{
			builder.OpenElement(147, "p");
			builder.AddAttribute(148, "class", "dnote");
			builder.AddAttribute(149, "data-tone", "bad");
			builder.AddAttribute(150, "role", "alert");
			builder.AddContent(151, failure);
			builder.CloseElement();
		}
		if (_leftOut is { } leftOut)
		{
			builder.OpenElement(152, "p");
			builder.AddAttribute(153, "class", "dnote");
			builder.AddAttribute(154, "data-tone", "warn");
			builder.AddAttribute(155, "role", "status");
			builder.AddContent(156, leftOut);
			builder.CloseElement();
		}

		builder.OpenElement(157, "div");
		builder.AddAttribute(158, "class", "dfoot-row");
		// The footer picks one state, in this order: after a partial cancel, only Close. In the
		// cancel step for a changeable shift, Keep it and Cancel shift. For a changeable shift,
		// Cancel shift and Edit. Otherwise Close, which also covers reading and failed reads.
		if (_leftOut != null)
		{
			builder.OpenElement(159, "button");
			builder.AddAttribute(160, "type", "button");
			builder.AddAttribute(161, "class", "dsave");
			builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
			builder.AddElementReferenceCapture(163, value => _close = value);
			builder.AddContent(164, "Close");
			builder.CloseElement();
		}
		else if (_shift is { CanChange: true } && _cancelling)
		{
			builder.OpenElement(165, "button");
			builder.AddAttribute(166, "type", "button");
			builder.AddAttribute(167, "class", "dcancel");
			// aria-disabled only marks the button and clicks still arrive. The _busy check in
			// CancelShiftAsync is what stops a second request.
			builder.AddAttribute(168, "aria-disabled", _busy ? "true" : null);
			builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _cancelling = false; }));
			builder.AddContent(170, "Keep it");
			builder.CloseElement();
			builder.AddMarkupContent(171, "\n                        ");
			builder.OpenElement(172, "button");
			builder.AddAttribute(173, "type", "button");
			builder.AddAttribute(174, "class", "dsave");
			builder.AddAttribute(175, "aria-disabled", _busy ? "true" : null);
			builder.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelShiftAsync));
			builder.AddContent(177, _busy ? "Cancelling…" : "Cancel shift");
			builder.CloseElement();
		}
		else if (_shift is { CanChange: true })
		{
			builder.OpenElement(178, "button");
			builder.AddAttribute(179, "type", "button");
			builder.AddAttribute(180, "class", "dcancel");
			builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _cancelling = true; }));
			builder.AddContent(182, "Cancel shift");
			builder.CloseElement();
			builder.AddMarkupContent(183, "\n                        ");
			builder.OpenElement(184, "button");
			builder.AddAttribute(185, "type", "button");
			builder.AddAttribute(186, "class", "dsave");
			builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditAsync));
			builder.AddContent(188, "Edit");
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(189, "button");
			builder.AddAttribute(190, "type", "button");
			builder.AddAttribute(191, "class", "dsave");
			builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
			builder.AddContent(193, "Close");
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// Runs on every parameter set, cascaded ones included, hence the early return when Request is
	/// unchanged.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		if (Request == _for) return;
		_for = Request;
		// Bumping the counter invalidates any read still waiting for the previous request,
		// including one started by the freshness callback.
		_seq++;

		if (Request == null)
		{
			_freshnessSource?.Dispose();
			_freshnessSource = null;
			return;
		}

		// Clearing everything first keeps the last shift, its error and its cancel step from
		// showing under the new request while it loads.
		_shift = null;
		_failure = null;
		_busy = false;
		_cancelling = false;
		_andLater = false;
		_leftOut = null;

		// Registered once, while this element is shared across slides: it is
		// torn down when the slide is closed or the panel goes. Asking again
		// for each shift would stack a callback per shift, since nothing in
		// between unregisters.
		_freshnessSource ??= Freshness?.Register(async () =>
		{
			await ReadAsync();
			await InvokeAsync(StateHasChanged);
		});

		// Captured because another request may arrive during the read. This call must then not
		// open the cancel step on that one.
		var seq = _seq;
		await ReadAsync();

		// A slide that asked for the cancel opens on the question, but only
		// for a shift that can still be changed at all: one invoiced since
		// has nothing left to cancel, and a read that failed has nothing to
		// ask it of.
		if (seq == _seq && Request?.AskCancel == true && _shift is { CanChange: true })
			_cancelling = true;
	}

	/// <summary>
	/// A null answer becomes a failure message rather than an exception, and Loaded is reported
	/// only for a completed read. Both OnParametersSetAsync and the freshness callback call it. The
	/// callback asks for its own render afterwards, since nothing else triggers one for it. A
	/// refresh read does not clear _shift first, so a failed refresh keeps the old shift on screen
	/// beside the message.
	/// </summary>
	private async Task ReadAsync()
	{
		if (Request is not { } request) return;
		var mine = _seq;
		try
		{
			var shift = await Api.GetOwnShiftAsync(request.ShiftId);
			if (mine != _seq) return;
			_shift = shift;
			_failure = shift == null ? "That shift is no longer there, or it is not yours to see." : null;
			_freshnessSource?.Loaded();
		}
		catch (Exception ex)
		{
			// An exception for an earlier request is dropped, just like a late result.
			if (mine == _seq) _failure = ex.ToUserMessage();
		}
	}

	private Task EditAsync()
	{
		// Does nothing until the shift has been read. The host decides what the slide opens.
		if (_shift is not { } shift) return Task.CompletedTask;
		return OnSlide.InvokeAsync(new OwnBookSlide(shift.ClientId, shift.Id, null, null));
	}

	private async Task CancelShiftAsync()
	{
		// The _busy check is needed because the buttons are only marked aria-disabled.
		if (_shift is not { } shift || _busy) return;
		_busy = true;
		_failure = null;
		try
		{
			// Sends the Version read with the shift alongside its id. AndLater asks for the later
			// repeats as well.
			var done = await Api.CancelOwnShiftAsync(new OwnShiftCancelRequest
			{
				ShiftId = shift.Id,
				Version = shift.Version,
				AndLater = _andLater
			});
			// Raised before the close decision, so the host hears of the change whether the panel
			// stays or goes.
			await OnChanged.InvokeAsync();
			// For example, Skipped 2 keeps the panel open with CancelLeftOut(2) in the footer, and
			// its Close button is focused after the render.
			if (done.Skipped > 0)
			{
				// What was not cancelled must be said, not left to look like
				// everything stood: a repeat the contractor booked themselves
				// into is not the organisation's to cancel.
				//
				// The panel stays up with only a Close button. A cancel that
				// did everything it was asked closes as it always did: there
				// is nothing left to read.
				_leftOut = OwnRosterWords.CancelLeftOut(done.Skipped);
				_cancelling = false;
				_focusClose = true;
			}
			else
			{
				await OnClose.InvokeAsync();
			}
		}
		catch (Exception ex)
		{
			_failure = ex.ToUserMessage();
		}
		finally
		{
			_busy = false;
		}
	}

	/// <summary>
	/// While a cancel is in flight every close path is ignored, Escape and the scrim included.
	/// </summary>
	private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

	private Task KeydownAsync(KeyboardEventArgs e) =>
		e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

	/// <summary>
	/// Errors from FocusAsync are caught and dropped, so a focus that fails does not break the
	/// render.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		var open = IsOpen;
		if (open && !_wasOpen)
		{
			try { await _panel.FocusAsync(preventScroll: true); } catch { }
		}

		_wasOpen = open;

		if (_focusClose)
		{
			// Taken after the render, since the Close button only exists
			// once the note on what was left out has been drawn.
			_focusClose = false;
			try { await _close.FocusAsync(preventScroll: true); } catch { }
		}
	}
}
