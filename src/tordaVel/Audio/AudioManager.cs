/*
 * Keeps track of the Windows audio output endpoints, chooses the one used for playback, and reads
 * and writes this process's volume on it. A single instance is created lazily and reached through
 * Instance. Initialise must run once before anything else, because it creates the device
 * enumerator that BindActiveDevices, GetDefaultDevice and the notification callbacks all use.
 * Initialise picks the device stored in settings or the system default, registers for Core Audio
 * endpoint notifications, and starts a 250 ms timer that polls the session volume and raises
 * SystemVolumeChanged on the WPF dispatcher. The notification handlers refresh ActiveDevices and
 * may move CurrentDevice, whose setter saves the choice and restarts playback when it replaces an
 * earlier device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Timers;
using CSCore.CoreAudioAPI;
using CSCore.SoundOut;
using CSCore.Win32;
using CSCore.Codecs;
using Timer = System.Timers.Timer;

namespace tordaVel.Audio
{
    /// <summary>
    /// The enumerator calls the IMMNotificationClient methods below only after Initialise registers
    /// this instance.
    /// </summary>
    public class AudioManager : IMMNotificationClient
    {
        private Timer volumeCheckTimer;
        /// <summary>
        /// Last polled session volume scaled by 1000. The value -1 means no reading yet, so the
        /// first successful poll (0 to 1000) always differs and raises SystemVolumeChanged.
        /// </summary>
        private int volume = -1;
        /// <summary>
        /// Snapshot of active output endpoints, replaced as a whole by BindActiveDevices. It is
        /// empty until Initialise runs.
        /// </summary>
        public List<MMDevice> ActiveDevices { get; private set; } = new List<MMDevice>();

        /// <summary>
        /// Created in Initialise; every enumeration, default lookup and notification registration
        /// goes through it.
        /// </summary>
        private MMDeviceEnumerator deviceEnumerator;

        private MMDevice currentDevice;

        /// <summary>
        /// Thread-safe singleton initialisation
        /// </summary>
        private static readonly Lazy<AudioManager> instance = new Lazy<AudioManager>(() =>
        {
            return new AudioManager();
        });

        /// <summary>
        /// Private, so Instance is the only way to get one.
        /// </summary>
        private AudioManager() { }

        public static AudioManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public MMDevice CurrentDevice
        {
            get { return currentDevice; }
            // Ignores null and any device with the same DeviceID as the current one. Assigning an
            // equal device therefore neither writes settings nor restarts playback.
            set
            {
                // Nullable is cleared via settings editor
                if (value == null) return;

                if (currentDevice?.DeviceID != value.DeviceID)
                {
                    var oldDevice = currentDevice;
                    currentDevice = value;
                    // Saving the ID here makes the next Initialise prefer this device over the
                    // system default.
                    Settings.PreferredAudioOutputRouteIdentifier = value.DeviceID;
                    Log.Info($"Current audio device now set to '{value.FriendlyName}'.");
                    // The first assignment has no previous device, so it does not restart
                    // playback.
                    if (oldDevice != null)
                    {
                        Log.Info($"Device was changed from '{oldDevice.FriendlyName}', so restarting playback...");
                        PlaybackManager.Instance.Restart();
                    }
                }
            }
        }

        public void Initialise()
        {
            using (var group = new Log.Group($"{nameof(AudioManager)}.{nameof(Initialise)}()", 500))
            {
                // Must exist before BindActiveDevices, which enumerates through it.
                deviceEnumerator = new MMDeviceEnumerator();

                BindActiveDevices();

                // Start up with current and default device active.
                group.Info("Getting default sound output device...");
                // Preference order: the stored device ID if it is among the active devices,
                // otherwise the system multimedia default. For example, a stored ID for an
                // unplugged headset falls through to the default.
                var prefDeviceID = Settings.PreferredAudioOutputRouteIdentifier;
                MMDevice defaultDevice = null;
                foreach (var device in ActiveDevices)
                {
                    if (device.DeviceID == prefDeviceID)
                    {
                        defaultDevice = device;
                        break;
                    }
                }

                if (defaultDevice == null)
                {
                    defaultDevice = GetDefaultDevice();
                }

                if (defaultDevice != null)
                {
                    group.Info($"Initialising default sound output device '{defaultDevice.FriendlyName}' with some dummy audio...");
                    try
                    {
                        // Opening a WasapiOut on the device and initialising it with a short file
                        // checks that the device accepts a stream before it becomes current. The
                        // output and source are disposed straight away without playing.
                        using (var output = new WasapiOut { Device = defaultDevice })
                        {
                            var initFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "CoreAudioInit.mp3");
                            using (var source = CodecFactory.Instance.GetCodec(initFile))
                            {
                                output.Initialize(source);
                            }
                        }

                        // Reached only when that check succeeded. On failure the exception is
                        // logged and rethrown, and CurrentDevice stays unset.
                        CurrentDevice = defaultDevice;
                    }
                    catch (Exception e)
                    {
                        group.Error($"Failed to initialise default sound output device '{defaultDevice.FriendlyName}' with dummy audio.", e);
                        throw e;
                    }
                }
                else
                {
                    group.Error("Couldn't find default sound output device. TODO: handle!");
                }

                group.Info("Registering for sound output device change notifications...");
                // From here on, the enumerator calls the IMMNotificationClient methods below.
                deviceEnumerator.RegisterEndpointNotificationCallback(this);

                group.Info("Sound output initialised.");

                // Elapsed runs on a thread pool thread every 250 ms, so the event is passed to the
                // WPF dispatcher before handlers run.
                volumeCheckTimer = new Timer(250) { AutoReset = true };
                volumeCheckTimer.Elapsed += (sender, eventArgs) =>
                {
                    var newVolume = GetSystemVolume();
                    // Null when there is no current device or this process has no audio session on
                    // it yet; such ticks leave volume unchanged.
                    if (newVolume != null)
                    {
                        // Scales 0–1 to 0–1000 and truncates. For example, 0.4567 becomes 456, so
                        // changes smaller than 0.001 are not reported.
                        var volumePercent = (int)(newVolume * 1000);
                        if (volumePercent != volume)
                        {
                            Log.Info($"System volume changed from {volume} to {volumePercent}.");
                            volume = volumePercent;
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                SystemVolumeChanged?.Invoke(this, null);
                            });
                        }
                    }
                };
                volumeCheckTimer.Start();
            }

            // Re-reads the endpoint list once more after registration, outside the log group.
            BindActiveDevices();
        }

        private void BindActiveDevices()
        {
            Log.Info($"{nameof(BindActiveDevices)}() called");

            // Keeps only output (render) endpoints in the Active state; disabled, unplugged or
            // absent devices are left out.
            ActiveDevices = deviceEnumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active).ToList();
        }

        public float? GetSystemVolume()
        {
            var session = GetVolumeObject();
            return session?.MasterVolume;
        }

        public void SetSystemVolume(float volume)
        {
            var session = GetVolumeObject();
            if (session == null) return;

            // Out-of-range values are clamped, so 1.3 becomes 1. Nothing happens when no session
            // is found.
            session.MasterVolume = volume.Clamp(0, 1);
        }

        private MMDevice FindDevice(string deviceID)
        {
            // Searches only the cached list, so a device that joined or left since the last
            // BindActiveDevices returns null.
            return ActiveDevices?.Find(d => d.DeviceID == deviceID);
        }

        private MMDevice GetDefaultDevice()
        {
            try
            {
                // Failures, such as no default output device being present, are logged and
                // returned as null so callers can test for it.
                return deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
            catch (Exception ex)
            {
                Log.Error("Couldn't find default audio endpoint.", ex);
                return null;
            }
        }

        private SimpleAudioVolume GetVolumeObject()
        {
            // Read on the calling thread before the thread switch, so the worker uses this device
            // even if CurrentDevice changes in the meantime.
            var device = CurrentDevice;
            return DoOnMTAThread(() =>
            {
                // Volume is a property of the audio session rather than the endpoint
                // See: https://stackoverflow.com/a/21025431

                if (device != null)
                {
                    SimpleAudioVolume volume = null;

                    var sessionManager = AudioSessionManager2.FromMMDevice(device);
                    var sessionEnumerator = sessionManager.GetSessionEnumerator();
                    // Scans every session on the endpoint for the one owned by this process; if
                    // several match, the last one wins.
                    foreach (var session in sessionEnumerator)
                    {
                        var session2 = session.QueryInterface<AudioSessionControl2>();
                        if (session2?.ProcessID == Process.GetCurrentProcess().Id)
                        {
                            volume = session.QueryInterface<SimpleAudioVolume>();
                        }
                    }

                    // Disposal errors are swallowed so that the volume object found above is still
                    // returned.
                    try
                    {
                        sessionEnumerator.Dispose();
                    }
                    catch
                    {
                    }

                    try
                    {
                        sessionManager.Dispose();
                    }
                    catch
                    {
                    }

                    return volume;
                }

                return null;
            });
        }

        public event EventHandler SystemVolumeChanged;

        /// <summary>
        /// Runs the action on an MTA thread. From an STA caller such as the WPF UI thread, the work
        /// is queued to the thread pool and the caller blocks until it finishes; an exception it
        /// throws is rethrown to the caller.
        /// </summary>
        private TReturn DoOnMTAThread<TReturn>(Func<TReturn> action)
        {
            // Any other apartment state, including STA and Unknown, takes the thread pool path
            // below.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                return action.Invoke();
            }

            // The worker writes result and error before it sets the handle, and they are read only
            // after WaitOne returns.
            TReturn result = default(TReturn);
            ExceptionDispatchInfo error = null;
            using (var waitHandle = new ManualResetEvent(false))
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        result = action.Invoke();
                    }
                    catch (Exception e)
                    {
                        // Capturing keeps the original stack trace when Throw rethrows it on the
                        // waiting thread.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        waitHandle.Set();
                    }
                });

                waitHandle.WaitOne();
                error?.Throw();
                return result;
            }
        }

        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState deviceState)
        {
            using (var group = new Log.Group($"{nameof(AudioManager)}.{nameof(IMMNotificationClient.OnDeviceStateChanged)}()", 500))
            {
                // Looked up before the list is refreshed, so a device that has just left the
                // Active state is still found.
                var device = FindDevice(deviceId);
                if (device != null)
                {
                    group.Info($"Audio device '{device.FriendlyName}' changed to {deviceState}.");
                }

                // After any state change, re-query the devices
                BindActiveDevices();

                // Initial state
                if (device == null && CurrentDevice == null)
                {
                    // Unknown device and no current device yet: the system default is adopted. The
                    // setter ignores null, so nothing changes when there is no default.
                    var newDevice = GetDefaultDevice();
                    group.Info($"Setting current device to '{newDevice?.FriendlyName}'.");
                    CurrentDevice = newDevice;
                }
                else if (device != null && CurrentDevice != null)
                {
                    // It's OK if a null CurrentDevice isn't bound to an actual device
                    // It's also OK if the device which changed isn't the current device
                    if (device != null && CurrentDevice != null && device.DeviceID == CurrentDevice.DeviceID && device.DeviceState != DeviceState.Active)
                    {
                        // Current device has changed, fall back to default device
                        var newDevice = GetDefaultDevice();
                        // Only the current device leaving the Active state triggers this fallback.
                        // For example, unplugging the current headset selects the system default,
                        // and the setter then restarts playback. If no default exists, the null is
                        // ignored and the old device stays current.
                        group.Info($"Audio device '{device.FriendlyName}' is no longer available. Setting current device to '{newDevice?.FriendlyName}'.");
                        CurrentDevice = newDevice;
                    }
                }
            }
        }

        void IMMNotificationClient.OnDeviceAdded(string deviceId)
        {
            using (var group = new Log.Group($"{nameof(AudioManager)}.{nameof(IMMNotificationClient.OnDeviceAdded)}()", 500))
            {
                // The list is refreshed first so that the new device can be found for logging.
                BindActiveDevices();

                var device = FindDevice(deviceId);
                if (device != null)
                {
                    group.Info($"Audio device '{device.FriendlyName}' added to system.");
                }
            }
        }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
            using (var group = new Log.Group($"{nameof(AudioManager)}.{nameof(IMMNotificationClient.OnDeviceRemoved)}()", 500))
            {
                // Looked up before the refresh, while the removed device is still in the cached
                // list.
                var device = FindDevice(deviceId);
                if (device != null)
                {
                    group.Info($"Audio device '{device.FriendlyName}' removed from system.");
                }

                BindActiveDevices();
            }
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow dataFlow, Role role, string deviceId)
        {
            using (var group = new Log.Group($"{nameof(AudioManager)}.{nameof(IMMNotificationClient.OnDefaultDeviceChanged)}()", 500))
            {
                var oldDevice = CurrentDevice;
                // Only refreshes the list and logs. CurrentDevice is not changed here, so output
                // stays on the chosen device when the system default moves.
                if (deviceId != oldDevice?.DeviceID)
                {
                    BindActiveDevices();

                    // Default device changed
                    var newDevice = FindDevice(deviceId);
                    group.Info($"Default system audio device changed from '{oldDevice?.FriendlyName}' to '{newDevice?.FriendlyName}'");
                }
            }
        }

        // Not used
        void IMMNotificationClient.OnPropertyValueChanged(string deviceId, PropertyKey key) { }
    }
}
