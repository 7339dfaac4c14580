/*
 * Reads and writes the volume and mute of the default multimedia speaker and microphone through
 * NAudio's MMDevice API, and relays their change notifications as system property events. Each
 * read or write finds the default endpoint again through GetDefault and disposes it after one use
 * inside WithDevice. WithDevice turns a missing device into an InvalidOperationException.
 * Notifications instead keep two long-lived devices in static fields under one lock. Those devices
 * are held until UnregisterCoreAudioNotify removes the handlers and disposes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evritra.Voice.ActionEngine;
using NAudio.CoreAudioApi;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Volume and mute of the default speaker and microphone through Windows Core Audio (NAudio's
    /// MMDevice API), and their change notifications. Where there is no such device, reads and writes
    /// throw, so that the callers give their own failure answers.
    /// </summary>
    public static class CoreAudioWrapper
    {
        private const string ClassName = "CoreAudioWrapper";
        /// <summary>
        /// Guards _notifySpeaker and _notifyMic across register and unregister.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Holds the endpoint that carries the speaker handler for as long as it is subscribed; it
        /// is replaced on each RegisterCoreAudioNotify.
        /// </summary>
        private static MMDevice _notifySpeaker;
        private static MMDevice _notifyMic;

        private static MMDevice GetDefault(DataFlow flow)
        {
            try
            {
                // Only the enumerator is disposed here. The endpoint it returns is owned, and
                // disposed, by the caller.
                using (var enumerator = new MMDeviceEnumerator())
                {
                    // Checked first, so a machine without such a device gives null instead of
                    // reaching GetDefaultAudioEndpoint.
                    return enumerator.HasDefaultAudioEndpoint(flow, Role.Multimedia) ? enumerator.GetDefaultAudioEndpoint(flow, Role.Multimedia) : null;
                }
            }
            catch (Exception e)
            {
                // Any enumeration failure is treated as "no device".
                Logger.Instance.Warn(ClassName, "GetDefault", $"No default {flow} device: {e.Message}");
                return null;
            }
        }

        private static T WithDevice<T>(DataFlow flow, Func<MMDevice, T> read)
        {
            // The throw expression turns a missing device into an exception, so the typed reads
            // never return an invented default value.
            using (var device = GetDefault(flow) ?? throw new InvalidOperationException($"No default {flow} device"))
            {
                return read(device);
            }
        }

        private static bool IsAvailable(DataFlow flow)
        {
            // The device is opened only to test for it and is disposed at once.
            using (var device = GetDefault(flow))
            {
                return device != null;
            }
        }

        public static bool IsSpeakerAvailable() => IsAvailable(DataFlow.Render);

        public static bool IsMicAvailable() => IsAvailable(DataFlow.Capture);

        /// <summary>
        /// The speaker volume, 0 to 100.
        /// </summary>
        public static int GetVolume() => WithDevice(DataFlow.Render, d => (int)Math.Round(d.AudioEndpointVolume.MasterVolumeLevelScalar * 100));

        public static void SetVolume(int value)
        {
            // Clamps the value to 0..100 and then scales it to the 0..1 scalar. For example, 150
            // gives 1.0, -5 gives 0 and 37 gives 0.37.
            float level = Math.Max(0, Math.Min(100, value)) / 100f;
            // The lambda returns a dummy true only to fit WithDevice's Func signature.
            WithDevice(DataFlow.Render, d => { d.AudioEndpointVolume.MasterVolumeLevelScalar = level; return true; });
        }

        public static bool GetMute() => WithDevice(DataFlow.Render, d => d.AudioEndpointVolume.Mute);

        public static void SetMute(bool mute) => WithDevice(DataFlow.Render, d => { d.AudioEndpointVolume.Mute = mute; return true; });

        public static bool GetMicMute() => WithDevice(DataFlow.Capture, d => d.AudioEndpointVolume.Mute);

        public static void SetMicMute(bool mute) => WithDevice(DataFlow.Capture, d => { d.AudioEndpointVolume.Mute = mute; return true; });

        /// <summary>
        /// True when one of the named processes (names without ".exe", any case) plays sound now;
        /// false with no speaker.
        /// </summary>
        public static bool IsAudioActivity(List<string> processNames)
        {
            // Checked before WithDevice, so a missing speaker yields false rather than the
            // exception WithDevice would throw.
            if (processNames == null || processNames.Count == 0 || !IsSpeakerAvailable())
            {
                return false;
            }
            return WithDevice(DataFlow.Render, d =>
            {
                var sessions = d.AudioSessionManager.Sessions;
                for (int i = 0; i < sessions.Count; i++)
                {
                    var session = sessions[i];
                    // Only sessions that are playing now count; other sessions are skipped.
                    if (session.State != NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive)
                    {
                        continue;
                    }
                    try
                    {
                        // Maps the session's process ID to a process name. ProcessName carries no
                        // ".exe", which matches the form the caller passes.
                        string name = Process.GetProcessById((int)session.GetProcessID).ProcessName;
                        if (processNames.Any(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        // The process ended meanwhile.
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Reports speaker volume and mute and microphone mute changes through
        /// SystemPropertyChangedRiser ("volume", "speaker", "microphone").
        /// </summary>
        public static bool RegisterCoreAudioNotify()
        {
            lock (_lock)
            {
                // Removes any earlier subscription first, so repeated calls neither add a second
                // handler nor keep the old devices.
                UnregisterCoreAudioNotify();
                _notifySpeaker = GetDefault(DataFlow.Render);
                _notifyMic = GetDefault(DataFlow.Capture);
                if (_notifySpeaker != null)
                {
                    _notifySpeaker.AudioEndpointVolume.OnVolumeNotification += OnSpeakerNotification;
                }
                if (_notifyMic != null)
                {
                    _notifyMic.AudioEndpointVolume.OnVolumeNotification += OnMicNotification;
                }
                // True when at least one endpoint is now watched; false when neither exists.
                return _notifySpeaker != null || _notifyMic != null;
            }
        }

        public static void UnregisterCoreAudioNotify()
        {
            lock (_lock)
            {
                if (_notifySpeaker != null)
                {
                    _notifySpeaker.AudioEndpointVolume.OnVolumeNotification -= OnSpeakerNotification;
                    // The device is disposed after its handler is removed, and the field is set to
                    // null so a second unregister does nothing.
                    _notifySpeaker.Dispose();
                    _notifySpeaker = null;
                }
                if (_notifyMic != null)
                {
                    _notifyMic.AudioEndpointVolume.OnVolumeNotification -= OnMicNotification;
                    _notifyMic.Dispose();
                    _notifyMic = null;
                }
            }
        }

        private static void OnSpeakerNotification(AudioVolumeNotificationData data)
        {
            // MasterVolume is 0..1 and is reported as 0..100, so 0.456 gives 46. Mute is reported
            // inverted: 1 means sound on and 0 means muted.
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("volume", (int)Math.Round(data.MasterVolume * 100));
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("speaker", data.Muted ? 0 : 1);
        }

        private static void OnMicNotification(AudioVolumeNotificationData data)
        {
            // The same inverted convention applies here: 1 means the microphone is live.
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("microphone", data.Muted ? 0 : 1);
        }
    }
}
