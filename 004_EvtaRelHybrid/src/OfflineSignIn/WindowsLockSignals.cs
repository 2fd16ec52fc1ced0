/*
 * Turns operating system events into the single LockNow event. Session changes and suspends arrive
 * through SystemEvents, and lid state arrives through a native power-setting callback registered
 * with an unmanaged parameter block. Start and Stop share a lock and a started flag, so each
 * subscribes or unsubscribes only once. Stop also releases the native registration and memory and
 * resets the gate.
 */
using System;
using System.Runtime.InteropServices;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>The three signals that say the person sitting in front of this laptop stepped away.</summary>
/// <remarks>
/// A session lock comes through SessionSwitch, sleep through PowerModeChanged, and a lid
/// close through the GUID_LIDSWITCH_STATE_CHANGE power setting notification. Subscribing and
/// unsubscribing go through OnDispatcher. Each signal passes the gate, which decides whether
/// it raises LockNow.
/// </remarks>
internal sealed class WindowsLockSignals : ISittingLockSignals, IDisposable
{
    /// <summary>GUID_LIDSWITCH_STATE_CHANGE.</summary>
    private static readonly Guid LidSwitchStateChange =
        new("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");

    /// <summary>
    /// Tells PowerSettingRegisterNotification that the recipient is a SubscribeParameters block
    /// holding a callback, not a window handle.
    /// </summary>
    private const int DeviceNotifyCallback = 2;  // DEVICE_NOTIFY_CALLBACK
    private const uint PowerSettingChange = 32787;  // WM_POWERBROADCAST / PBT_POWERSETTINGCHANGE

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate uint DeviceNotifyCallbackRoutine(nint context, uint type, nint setting);

    /// <summary>
    /// Native layout of the callback and context pair. It must stay at the address passed at
    /// registration until it is unregistered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SubscribeParameters
    {
        public nint Callback;
        public nint Context;
    }

    [DllImport("powrprof.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint PowerSettingRegisterNotification(ref Guid settingGuid, uint flags,
                                                                nint recipient, out nint registrationHandle);

    [DllImport("powrprof.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint PowerSettingUnregisterNotification(nint registrationHandle);

    /// <summary>
    /// Guards _started and the lid fields while Start and Stop run.
    /// </summary>
    private readonly object _sync = new();
    private readonly ILogger<WindowsLockSignals> _logger;
    private readonly LockSignalGate _gate;
    private readonly DeviceNotifyCallbackRoutine _lidCallback;

    private bool _started;
    private nint _lidRegistration;
    private nint _lidParameters;

    public WindowsLockSignals(ILogger<WindowsLockSignals> logger, TimeProvider? clock = null)
    {
        _logger = logger;
        _gate = new LockSignalGate(clock);
        // Held in a field so the unmanaged caller's delegate is not collected mid-flight.
        _lidCallback = OnPowerSetting;
    }

    /// <summary>
    /// Raised on whichever thread delivered the signal, which for a lid change is the native
    /// callback's thread. Handlers that touch the UI must marshal there themselves.
    /// </summary>
    public event Action<SittingLockReason>? LockNow;

    public void Start() => OnDispatcher(() =>
    {
        lock (_sync)
        {
            if (_started) return;
            SystemEvents.SessionSwitch += OnSessionSwitch;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            RegisterLid();
            _started = true;
        }
    });

    public void Stop() => OnDispatcher(() =>
    {
        lock (_sync)
        {
            if (!_started) return;
            SystemEvents.SessionSwitch -= OnSessionSwitch;
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            UnregisterLid();
            // Resetting the gate means signals after a later Start are judged without the state
            // left from before.
            _gate.Reset();
            _started = false;
        }
    });

    /// <summary>
    /// Because Dispose only calls Stop, an instance can be started again after being disposed.
    /// </summary>
    public void Dispose() => Stop();

    /// <summary>
    /// Enum.TryParse matches by name, so a Windows reason with no same-named WindowsSessionChange
    /// member is ignored. LockSignalGate.Locks chooses which changes lock, and Signal decides
    /// whether this one raises.
    /// </summary>
    private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        // The UI names the Windows session changes alike, without the Windows type.
        if (Enum.TryParse(e.Reason.ToString(), out WindowsSessionChange change) && LockSignalGate.Locks(change))
            Raise(SittingLockReason.SignedOut, _gate.Signal(SittingLockReason.SignedOut));
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Suspend)
            Raise(SittingLockReason.Suspend, _gate.Signal(SittingLockReason.Suspend));
    }

    /// <summary>
    /// Every path returns 0 and every exception is caught and logged, so nothing is thrown back
    /// into the native caller.
    /// </summary>
    private uint OnPowerSetting(nint context, uint type, nint setting)
    {
        try
        {
            if (type != PowerSettingChange || setting == 0)
                return 0;

            // POWERBROADCAST_SETTING: GUID, DataLength, Data. The lid state is a DWORD in Data.
            var guid = Marshal.PtrToStructure<Guid>(setting);
            // The GUID takes the first 16 bytes, so DataLength sits at offset 16 and the data
            // starts at offset 20.
            int dataLength = Marshal.ReadInt32(setting, 16);
            // Other power settings are ignored, and so is data shorter than a DWORD.
            if (guid != LidSwitchStateChange || dataLength < 4)
                return 0;

            // Whether this lid state raises is left to the gate.
            uint state = (uint)Marshal.ReadInt32(setting, 20);
            Raise(SittingLockReason.LidClosed, _gate.LidReading(state));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not read a lid notification");
        }
        return 0;
    }

    /// <summary>
    /// Handler exceptions are logged rather than thrown, so they do not reach SystemEvents or the
    /// native callback. A failing handler still stops the handlers after it in the invocation list.
    /// </summary>
    private void Raise(SittingLockReason reason, bool raise)
    {
        if (!raise) return;
        try
        {
            LockNow?.Invoke(reason);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "A lock-now handler failed ({Reason})", reason);
        }
    }

    private void RegisterLid()
    {
        try
        {
            // The block lives until UnregisterLid frees it. It stays allocated even when
            // registration fails, since Start still marks the instance started, and Stop releases
            // it then too.
            _lidParameters = Marshal.AllocHGlobal(Marshal.SizeOf<SubscribeParameters>());
            Marshal.StructureToPtr(
                new SubscribeParameters { Callback = Marshal.GetFunctionPointerForDelegate(_lidCallback), Context = 0 },
                _lidParameters, false);

            var guid = LidSwitchStateChange;
            uint status = PowerSettingRegisterNotification(ref guid, DeviceNotifyCallback,
                                                           _lidParameters, out _lidRegistration);
            if (status != 0)
            {
                _logger.LogInformation("The lid cannot be watched on this computer (status {Status})", status);
                _lidRegistration = 0;
            }
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            _logger.LogInformation(ex, "The lid cannot be watched on this computer");
            _lidRegistration = 0;
        }
    }

    private void UnregisterLid()
    {
        if (_lidRegistration != 0)
        {
            PowerSettingUnregisterNotification(_lidRegistration);
            _lidRegistration = 0;
        }
        if (_lidParameters != 0)
        {
            Marshal.FreeHGlobal(_lidParameters);
            _lidParameters = 0;
        }
    }

    /// <summary>
    /// Runs the action on the application's dispatcher when there is one and it is still
    /// running, and on the calling thread otherwise.
    /// </summary>
    private static void OnDispatcher(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // CheckAccess means the caller is already on the dispatcher thread. Invoke is also skipped
        // once shutdown has started, so in both cases the action runs directly.
        if (dispatcher is null || dispatcher.HasShutdownStarted || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }
}
