using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid;

/// <summary>
/// Classic (desktop) Outlook. <see cref="IOutlookMail"/> described what Raldalio thinks Outlook can
/// do; this is the part that actually drives it.
/// </summary>
public sealed class OutlookMail : IOutlookMail, IDisposable
{
	// How long CheckAsync waits for Outlook before it gives up.
	private static readonly TimeSpan CheckWait = TimeSpan.FromSeconds(25);

	private ILogger<OutlookMail> logger;

	// MAPI properties set on each inline attachment: the content id the HTML refers to, and the
	// flag that hides it from the attachment list. (PropertyAccessor is the classic Outlook MAPI
	// accessor for attachment-level properties.)
	private const string ContentIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
	private const string HiddenProperty = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";

	// Passed to CreateItem and Attachments.Add: olMailItem and olByValue.
	private const int MailItem = 0;

	private const int ByValue = 1;

	private readonly BlockingCollection<Action> _work;

	private readonly object _gate;

	private Thread? _thread;

	public OutlookMail(ILogger<OutlookMail> logger)
	{
		this.logger = logger;
		_work = [];
		_gate = new object();
	}

	/// <summary>
	/// Always true; whether classic Outlook is installed is only found out by CheckAsync or
	/// SendAsync.
	/// </summary>
	public bool Present => true;

	public async Task<OutlookReady> CheckAsync()
	{
		Task<OutlookReady> work = RunAsync(() =>
		{
			dynamic? application = Open();
			if (application is null)
			{
				return new OutlookReady([], "Classic Outlook is not installed on this computer, so Raldalio cannot send through it.");
			}
			List<string> accounts = [];
			string? @default = null;
			string? defaultStore = StoreId(() => application.Session.DefaultStore);
			dynamic session = application.Session;
			dynamic outlookAccounts = session.Accounts;
			int count = outlookAccounts.Count;
			// Outlook collections are 1-based.
			for (int i = 1; i <= count; i++)
			{
				dynamic account = outlookAccounts.Item(i);
				string? address = account.SmtpAddress;
				if (string.IsNullOrWhiteSpace(address))
				{
					continue;
				}
				accounts.Add(address.Trim());
				// Only the first account whose delivery store matches the default store is marked
				// default.
				if (@default is null && defaultStore is not null && StoreId(() => account.DeliveryStore) == defaultStore)
				{
					@default = address.Trim();
				}
			}
			return accounts.Count is 0
				? new OutlookReady([], "Outlook has no email account set up on this computer.")
				: new OutlookReady(accounts, null, Own: @default);
		});
		try
		{
			// On timeout the queued work keeps running on the Outlook thread; only this wait is
			// abandoned, and a later call queues behind it.
			return await work.WaitAsync(CheckWait);
		}
		catch (TimeoutException)
		{
			logger.LogWarning("Outlook did not answer within {Seconds}s", CheckWait.TotalSeconds);
			return new OutlookReady([], "Outlook did not answer. Open classic Outlook (not the new Outlook) on this computer, then try again.");
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "Outlook could not be reached");
			return new OutlookReady([], "Outlook could not be reached: " + ex.Message);
		}
	}

	public async Task<OutlookSendResult> SendAsync(OutlookEmail email)
	{
		// The files are staged before the work goes to the Outlook thread. Each one sits in a folder
		// named by a hash of its bytes, so two different files of the same name do not overwrite
		// each other.
		List<(OutlookFile File, string Path)> inline = [.. email.Inline.Select(f => (f, Stage(f)))];
		List<(OutlookFile File, string Path)> attached = [.. email.Attachments.Select(f => (f, Stage(f)))];
		try
		{
			return await RunAsync(() =>
			{
				dynamic application = Open() ?? throw new InvalidOperationException("Classic Outlook is not installed on this computer.");
				dynamic mail = application.CreateItem(MailItem);
				try
				{
					mail.To = email.To;
					mail.Subject = email.Subject;
					string? from = null;
					if (email.Account is { Length: > 0 })
					{
						dynamic accounts = application.Session.Accounts;
						string wanted = email.Account;
						int count = accounts.Count;
						for (int i = 1; i <= count; i++)
						{
							dynamic account = accounts.Item(i);
							string? address = account.SmtpAddress;
							if (string.Equals(address?.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
							{
								// Before HTMLBody is set: the signature is built in whichever
								// mailbox sends it, and Raldalio has handed Outlook HTML.
								object target = mail;
								// SendUsingAccount takes an object reference, so it is set with
								// PutRefDispProperty rather than a plain dynamic assignment.
								target.GetType().InvokeMember("SendUsingAccount", BindingFlags.PutRefDispProperty, null, target, new object[] { account });
								from = address!.Trim();
								break;
							}
						}
						if (from is null)
						{
							return new OutlookSendResult(false, null, "Outlook has no account " + wanted + " any more.");
						}
					}
					foreach ((OutlookFile file, string path) in inline)
					{
						// Inline parts go in before the body, so Outlook resolves the body's cid:
						// references against them.
						dynamic attachment = mail.Attachments.Add(path, ByValue, Type.Missing, file.FileName);
						// A missing content id is written as an empty string, which no cid:
						// reference in the body can match.
						attachment.PropertyAccessor.SetProperty(ContentIdProperty, file.ContentId ?? "");
						attachment.PropertyAccessor.SetProperty(HiddenProperty, true);
					}
					mail.HTMLBody = email.Html;
					foreach ((OutlookFile file, string path) in attached)
					{
						mail.Attachments.Add(path, ByValue, Type.Missing, file.FileName);
					}
					// With no account chosen, the sender is read back from whatever Outlook
					// picked; a COM failure here leaves it unknown rather than stopping the send.
					if (from is null)
					{
						try { from = ((string?)mail.SendUsingAccount?.SmtpAddress)?.Trim(); } catch (COMException) { from = null; }
					}
					mail.Send();
					return new OutlookSendResult(true, from, null);
				}
				finally
				{
					// Releases the item on the Outlook thread that created it, whether the send
					// succeeded, failed or returned early.
					if (Marshal.IsComObject(mail))
					{
						Marshal.FinalReleaseComObject(mail);
					}
				}
			});
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "Outlook did not send an email to {To}", email.To);
			// COM errors are turned into operator text; other exceptions pass their message
			// through.
			return new OutlookSendResult(false, null, ex is COMException com ? Plain(com) : ex.Message);
		}
	}

	private static object? Open()
	{
		Type? type = Type.GetTypeFromProgID("Outlook.Application");
		return type is null ? null : Activator.CreateInstance(type);
	}

	// The StoreID of a store (mailbox), or null when Outlook cannot give it.
	private static string? StoreId(Func<object?> store)
	{
		try
		{
			dynamic? found = store();
			return (string?)found?.StoreID;
		}
		catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
		{
			// Without an id no account is marked as the default; the accounts are still listed.
			return null;
		}
	}

	// What an operator sees instead of the HRESULT. The COMException is kept in the log.
	private static string Plain(COMException ex) => string.IsNullOrWhiteSpace(ex.Message) ? "Outlook refused it." : ex.Message.Trim();

	/// <summary>Where the parts that Outlook needs as files are written.</summary>
	internal static string StagingFolder => Path.Combine(Path.GetTempPath(), "Raldalio", "outlook");

	private static string Stage(OutlookFile file)
	{
		// Only the first 16 hex characters (64 bits) of the SHA-256 name the folder, e.g.
		// "3F2A9C01B7D4E580".
		string folder = Path.Combine(StagingFolder, Convert.ToHexString(SHA256.HashData(file.Content)).Substring(0, 16));
		Directory.CreateDirectory(folder);
		// The recipient's client shows this name, so only characters a file name cannot hold are
		// replaced.
		string name = string.Concat(file.FileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
		// A name made only of whitespace would leave no file name, so "file" is used instead.
		string path = Path.Combine(folder, string.IsNullOrWhiteSpace(name) ? "file" : name);
		// A file already staged with the same content hash and length is reused rather than
		// written again.
		if (!File.Exists(path) || new FileInfo(path).Length != file.Content.Length)
		{
			File.WriteAllBytes(path, file.Content);
		}
		return path;
	}

	private Task<T> RunAsync<T>(Func<T> work)
	{
		Start();
		// Continuations run off the Outlook thread, so an awaiting caller never blocks the queue
		// that would complete it.
		TaskCompletionSource<T> done = new(TaskCreationOptions.RunContinuationsAsynchronously);
		// Every Outlook call, including Open, runs on the one STA thread, so the COM objects are
		// never touched from the caller's thread.
		_work.Add(() =>
		{
			try
			{
				// TrySet is used so a result is set once even if the caller has already given up
				// on the task.
				done.TrySetResult(work());
			}
			catch (Exception ex)
			{
				done.TrySetException(ex);
			}
		});
		return done.Task;
	}

	private void Start()
	{
		lock (_gate)
		{
			if (_thread is not null)
			{
				return;
			}
			_thread = new Thread(() =>
			{
				// Runs until Dispose calls CompleteAdding, then the loop ends and the thread
				// exits; work added after that throws from Add.
				foreach (Action work in _work.GetConsumingEnumerable())
				{
					work();
				}
			}) { IsBackground = true, Name = "Raldalio Outlook" };
			// COM objects created on this thread need a single-threaded apartment; Outlook
			// automation from an MTA thread can fail or marshal every call.
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Start();
		}
	}

	public void Dispose() => _work.CompleteAdding();
}
