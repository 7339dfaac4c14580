/*
 * Notifiers for audio state changes that share one registration path through CoreAudioWrapper. The
 * microphone, speaker and volume classes override only PropertyName and inherit Register and
 * Unregister from CoreAudioNotifier. CoreAudioNotifier calls the wrapper only while unregistered
 * and records the outcome in IsRegistered.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using Vlog = Evritra.Voice.Common.Logger;
using Windows.Devices.Radios;
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine
{
    internal class MicrophoneChangedNotifier : CoreAudioNotifier
    {
        public override string PropertyName => "MicrophoneOnOff";
    }
    internal class SpeakerChangedNotifier : CoreAudioNotifier
    {
        public override string PropertyName => "SpeakerOnOff";
    }
    internal class VolumeChangedNotifier : CoreAudioNotifier
    {
        public override string PropertyName => "VolumeValue";
    }
    internal class CoreAudioNotifier : SystemPropertyChangedNotifier
    {
        private static readonly string ClassName = "CoreAudioNotifier";

        public override string PropertyName => "CoreAudio";

        public override bool Register()
        {
            try
            {
                if (IsRegistered)
                {
                    return true;
                }
              
                // The wrapper's result becomes the flag, so a false return leaves the notifier
                // unregistered and a later Register call tries again.
                IsRegistered = CoreAudioWrapper.RegisterCoreAudioNotify();

                return IsRegistered;
            }
            catch (Exception e)
            {
                Vlog.Instance.Error(ClassName, nameof(Register), "Exception={0}", e.Message);
            }
            IsRegistered = false;

            return false;
        }
        public override void Unregister()
        {
            try
            {
                if (!IsRegistered)
                {
                    return;
                }
                // If this call throws, the flag stays set and the exception is only logged, so a
                // later Unregister makes the call again.
                CoreAudioWrapper.UnregisterCoreAudioNotify();
                IsRegistered = false;

            }
            catch (Exception e)
            {
                Vlog.Instance.Error(ClassName, nameof(Unregister), "Exception={0}", e.Message);
            }
        }
    }
}
