using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Asks for a PIN, and asks twice when a new PIN is made. The answer is a
/// <see cref="PinPromptAnswer"/>.
/// </summary>
/// <remarks>
/// Typing goes through <see cref="PinEntry"/>. Keys are checked in
/// <see cref="OnPreviewTextInput"/>, and paste is refused. The pad is there
/// for pointers and touch: digits, a backspace, and nothing else.
/// </remarks>
internal sealed partial class PinWindow : Window
{
	private readonly PinPromptRequest _request;
	private readonly PinWindowLook _look;
	private PasswordBox _typingInto;
	private PinPromptAnswer _answer;

	// What was last put in SaidNote, so it is read out once and only when the
	// sentence changes.
	private string _said;

	/// <param name="request">What the caller can say, and what counts as an answer.</param>
	/// <param name="look">The stylesheet this window's theme is held to.</param>
	public PinWindow(PinPromptRequest request, PinWindowLook look)
	{
		ArgumentNullException.ThrowIfNull(request);
		ArgumentNullException.ThrowIfNull(look);

		_request = request;
		_look = look;
		InitializeComponent();

		// This tree carries its own theme, whatever the application chose.
		look.ApplyTo(Resources);
		// The width follows the look's body size, so at a size of 14 the window is 350 wide.
		Width = Math.Round(look.BodySize * 25.0);

		Icon = AppIcon();
		Title = request.Title;
		AutomationProperties.SetName(this, request.Title);

		Heading.Text = request.Title;
		LeadText.Text = request.Lead;
		ShowText(NoteText, request.Note);

		var warning = request.Warning;
		// An empty warning is treated as none, so the warning border stays collapsed.
		if (warning is not null and not "")
		{
			WarningText.Text = warning;
			WarningNote.Visibility = Visibility.Visible;
		}

		var twice = request.Kind == PinPromptKind.CreateNewPin;
		LabelField(FirstBox, FirstLabel, twice ? "New PIN" : "PIN");
		// The note has to be in the automation tree somewhere. The first box
		// carries it, because that is the field the name is read into.
		AutomationProperties.SetHelpText(FirstBox, request.Warning ?? request.Note ?? request.Lead);

		if (twice)
		{
			SecondPart.Visibility = Visibility.Visible;
			LabelField(SecondBox, SecondLabel, "Type it again");
		}

		AcceptButton.Content = request.Accept;
		AutomationProperties.SetName(AcceptButton, request.Accept);

		CancelButton.Content = "Cancel";
		AutomationProperties.SetName(CancelButton, "Cancel");

		AutomationProperties.SetName(BackspaceKey, "Backspace");
		BackspaceKey.ToolTip = "Backspace";
		AutomationProperties.SetName(Pad, "Digit buttons");

		_typingInto = FirstBox;

		foreach (var box in new[] { FirstBox, SecondBox })
		{
			// The box stops taking characters at the length the prompt kind allows, so neither
			// typing nor the pad can go past it.
			box.MaxLength = PinEntry.DigitsFor(request.Kind);
			box.PreviewTextInput += OnPreviewTextInput;
			box.PreviewKeyDown += OnPreviewKeyDown;
			box.GotKeyboardFocus += (_, _) => _typingInto = box;

			// No paste into a PIN box.
			CommandManager.AddPreviewExecutedHandler(box, RefusePaste);
			CommandManager.AddPreviewCanExecuteHandler(box, CannotPaste);

			// No input method on the boxes.
			InputMethod.SetIsInputMethodEnabled(box, false);
		}

		// Typing in the first box takes away whatever was last said, since it no longer applies.
		FirstBox.PasswordChanged += (_, _) => Say(null);
		// A verdict is given while the repeat is typed, so a mismatch shows before Accept is
		// pressed.
		SecondBox.PasswordChanged += (_, _) => SayWhileTyping();

		Loaded += (_, _) => FirstBox.Focus();
		SourceInitialized += (_, _) => TitleBarFollowsTheme();

		Closed += (_, _) =>
		{
			// The boxes are emptied on close so the PIN does not outlast the window.
			FirstBox.Clear();
			SecondBox.Clear();
		};
	}

	/// <summary>
	/// What the operator settled on, or <see langword="null"/> if there is
	/// none; taking it clears it.
	/// </summary>
	public PinPromptAnswer TakeAnswer()
	{
		var answer = _answer;
		// The answer is handed out once; a second call returns null.
		_answer = null;
		return answer;
	}

	/// <summary>
	/// The application's icon; if it is not there, the window is without one.
	/// </summary>
	private static ImageSource AppIcon()
	{
		try
		{
			return BitmapFrame.Create(new Uri(
				"pack://application:,,,/EvtaRel.Hybrid;component/Assets/Icons/evtarel.ico",
				UriKind.Absolute));
		}
		catch
		{
			// A missing or unreadable icon is not a reason to keep the dialog from opening.
			return null;
		}
	}

	/// <summary>The same name, twice: as the box is named and as its label reads.</summary>
	private static void LabelField(PasswordBox box, TextBlock label, string name)
	{
		label.Text = name;
		AutomationProperties.SetName(box, name);
	}

	/// <summary>Shows a line of helper text, or takes it away when there is none.</summary>
	private static void ShowText(TextBlock block, string text)
	{
		block.Text = text ?? "";
		block.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
	}

	/// <summary>
	/// Turns away whatever <see cref="PinEntry"/> does not take before it gets in.
	/// </summary>
	private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
	{
		if (!PinEntry.Takes(e.Text))
		{
			e.Handled = true;
		}
	}

	/// <summary>
	/// Keeps the space bar away from the box; a space does not come through
	/// as text input.
	/// </summary>
	private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Space is handled as a key and never reaches the text input check, so it is turned away
		// here.
		if (e.Key == Key.Space)
		{
			e.Handled = true;
		}
	}

	private static void RefusePaste(object sender, ExecutedRoutedEventArgs e)
	{
		if (ReferenceEquals(e.Command, ApplicationCommands.Paste))
		{
			e.Handled = true;
		}
	}

	private static void CannotPaste(object sender, CanExecuteRoutedEventArgs e)
	{
		if (!ReferenceEquals(e.Command, ApplicationCommands.Paste))
		{
			return;
		}

		// Marking paste as unable to run also greys it out in the box's context menu, not only
		// blocks it.
		e.CanExecute = false;
		e.Handled = true;
	}

	/// <summary>A digit off the keypad, sent the way the keyboard sends it.</summary>
	private void OnDigit(object sender, RoutedEventArgs e)
	{
		if (sender is not Button { Tag: string digit })
		{
			return;
		}

		var box = FieldForThePad();

		// Goes in as text input, so the same check applies as for the keyboard.
		TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, box, digit));
	}

	private void OnBackspace(object sender, RoutedEventArgs e)
	{
		var box = FieldForThePad();

		// Going through the editing command keeps the box's own rules; on an empty box it cannot
		// execute and the touch does nothing.
		if (EditingCommands.Backspace.CanExecute(null, box))
		{
			EditingCommands.Backspace.Execute(null, box);
		}
	}

	/// <summary>
	/// Whichever box the keyboard went to last; put the focus back on it if a
	/// touch on the pad took it somewhere else, so the two cannot disagree.
	/// </summary>
	private PasswordBox FieldForThePad()
	{
		// A box that is hidden, such as the second one when a PIN is only asked once, is never
		// typed into from the pad; the first box is used instead.
		var box = _typingInto.IsVisible ? _typingInto : FirstBox;

		if (!box.IsKeyboardFocused)
		{
			box.Focus();
		}

		return box;
	}

	private void OnAccept(object sender, RoutedEventArgs e)
	{
		PinEntryVerdict verdict;

		// Both buffers are disposed before the verdict is acted on, so the digits are wiped even
		// when the answer is refused.
		using (var typed = Read(FirstBox))
		using (var repeated = _request.Kind == PinPromptKind.CreateNewPin ? Read(SecondBox) : DigitBuffer.Empty())
		{
			verdict = PinEntry.Decide(_request.Kind, typed.Digits, repeated.Digits, _request.Check);
		}

		if (verdict.Answer is { } answer)
		{
			_answer = answer;
			// Setting the dialog result closes the window, so nothing after this runs.
			DialogResult = true;
			return;
		}

		var box = verdict.Field == PinField.Second ? SecondBox : FirstBox;

		// Clearing the first box clears the second too, since a repeat that no longer has its
		// first entry to match means nothing.
		if (verdict.ClearField)
		{
			box.Clear();

			if (ReferenceEquals(box, FirstBox))
			{
				SecondBox.Clear();
			}
		}

		box.Focus();
		Say(verdict.Sentence);
	}

	/// <summary>What the box holds, moved into ours so it can be wiped.</summary>
	private static DigitBuffer Read(PasswordBox box)
	{
		// The secure string the box hands out is disposed once its digits are copied into the
		// buffer.
		using (var secret = box.SecurePassword)
		{
			return DigitBuffer.Read(secret);
		}
	}

	/// <summary>Said while the second PIN is typed.</summary>
	private void SayWhileTyping()
	{
		if (_request.Kind != PinPromptKind.CreateNewPin)
		{
			return;
		}

		using (var first = Read(FirstBox))
		using (var second = Read(SecondBox))
		{
			Say(PinEntry.WhileTyping(first.Digits, second.Digits, _request.Check));
		}
	}

	/// <summary>Shows a sentence under the boxes and has it read out once.</summary>
	private void Say(string sentence)
	{
		// Said only when the sentence differs, so typing that keeps the same verdict is not read
		// out again on every key.
		if (string.Equals(_said, sentence, StringComparison.Ordinal))
		{
			return;
		}

		_said = sentence;
		SaidText.Text = sentence ?? "";
		SaidNote.Visibility = sentence is null ? Visibility.Collapsed : Visibility.Visible;

		if (sentence is null)
		{
			return;
		}

		// A note that only changes isn't read on its own; say the new line.
		var peer = UIElementAutomationPeer.FromElement(SaidText)
			?? UIElementAutomationPeer.CreatePeerForElement(SaidText);

		peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
	}

	/// <summary>
	/// Colours the window's decoration; without this it stays the system's light bar.
	/// </summary>
	private void TitleBarFollowsTheme()
	{
		// Under high contrast the system draws the frame itself, and a look not taken from the
		// theme leaves the bar as the system makes it.
		if (!_look.FromTheme || SystemParameters.HighContrast)
		{
			return;
		}

		var handle = new WindowInteropHelper(this).Handle;

		// Before the source is initialized there is no window handle, and the attributes cannot be
		// set on a zero handle.
		if (handle == IntPtr.Zero)
		{
			return;
		}

		try
		{
			// Anything but an explicit false asks for the dark bar, so a look whose darkness is
			// unknown still gets a dark title bar.
			var dark = _look.Dark != false ? 1 : 0;
			DwmSetWindowAttribute(handle, DwmwaUseImmersiveDarkMode, ref dark, sizeof(int));

			if (_look.Brushes.TryGetValue("PinSurface", out var surface) && surface is System.Windows.Media.SolidColorBrush surfaceBrush)
			{
				var colour = surfaceBrush.Color;
				var colourref = ColourRef(colour);
				// COLORREF wants red in the low byte, so a surface of R=0x20, G=0x30, B=0x40 goes
				// to the caption as 0x00403020.
				DwmSetWindowAttribute(handle, DwmwaCaptionColor, ref colourref, sizeof(int));
			}

			if (_look.Brushes.TryGetValue("PinText", out var ink) && ink is System.Windows.Media.SolidColorBrush inkBrush)
			{
				var colour = inkBrush.Color;
				var colourref = ColourRef(colour);
				DwmSetWindowAttribute(handle, DwmwaTextColor, ref colourref, sizeof(int));
			}
		}
		catch
		{
			// A title bar keeps its old colours; it is nobody's reason to
			// keep a PIN from being entered.
		}
	}

	// COLORREF is 0x00BBGGRR.
	private static int ColourRef(System.Windows.Media.Color colour) =>
		colour.R | (colour.G << 8) | (colour.B << 16);

	private const int DwmwaUseImmersiveDarkMode = 20;
	private const int DwmwaCaptionColor = 35;
	private const int DwmwaTextColor = 36;

	[DllImport("dwmapi.dll")]
	private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
}
