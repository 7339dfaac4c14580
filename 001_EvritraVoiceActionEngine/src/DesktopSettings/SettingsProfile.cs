/*
 * Keeps named SettingProfile snapshots in a dictionary and saves it as JSON at
 * Paths.SettingsProfilesFilename. Initialize must run before any other use, since it creates
 * ProfileList and loads the file when it exists. Loading first seeds localized Reading and
 * VideoCall defaults, then swaps in the file's contents. SettingProfile pairs each device setting
 * with a flag saying whether to apply it: Create captures the machine's current values, and
 * RestoreSettings pushes back every value that is non-null and flagged.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Common;
using Evritra.Voice.Util;

using Newtonsoft.Json;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public  class SettingProfileController
    {
        private const string className = nameof(SettingProfileController);
        private static SettingProfileController _instance = null;
        /// <summary>
        /// Null until Initialize runs; calling AddProfile before that throws NullReferenceException
        /// on the indexer.
        /// </summary>
        public Dictionary<string, SettingProfile> ProfileList { get; protected set; } 
        public string Language { get; private set; }

        public static SettingProfileController Instance
        {
            get
            {
                if (_instance == null) // this is not thread safe
                {
                    _instance = new SettingProfileController();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Calling this again replaces the dictionary and reloads, dropping profiles that were
        /// added but not saved.
        /// </summary>
        public void Initialize(string language)
        {
            Language = language;
            ProfileList = new Dictionary<string, SettingProfile>();
            // When the file is missing the dictionary stays empty: the default profiles are
            // created only inside LoadProfileList.
            if (File.Exists(Paths.SettingsProfilesFilename))
            {
                LoadProfileList();
            }
            else
            {
                Logger.Instance.Info(className, nameof(Initialize), $"{Paths.SettingsProfilesFilename} does not exist...");
            }           
        }

        /// <summary>
        /// A null name is logged and ignored; an existing name is overwritten. The defaults pass
        /// save false so that loading does not rewrite the file.
        /// </summary>
        public void AddProfile(SettingProfile profile, string profileName, bool save = true)
        {
            if (profileName == null)
            {
                Logger.Instance.Error(className, nameof(AddProfile), "Setting profile name is null. How did this happen?");
                return;
            }

            ProfileList[profileName] = profile;
            if (save)
            {
                SaveProfileList();
            }
        }

        private void SaveProfileList()
        {
            
            try
            {
                // The file holds a JSON object keyed by profile name; a failed write is only
                // logged, leaving the in-memory list ahead of the file.
                var settingJson = JsonConvert.SerializeObject(ProfileList);
                System.IO.File.WriteAllText(Paths.SettingsProfilesFilename, settingJson);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(className, nameof(SaveProfileList), $"Exception while saving profiles {ex.Message}");
            }            
        }

        private void LoadProfileList()
        {
            try
            {
                CreateDefaultProfiles(); // insert default profiles in case the file doesn't get read
                var settingsProfiles = System.IO.File.ReadAllText(Paths.SettingsProfilesFilename);
                if (String.IsNullOrEmpty(settingsProfiles))
                {
                    Logger.Instance.Warn(className, nameof(LoadProfileList), "Setting Profile file cameback empty");
                    // Returning here keeps the seeded defaults as the whole list.
                    return;
                }

                // This replaces the whole dictionary, so the defaults survive only if the file
                // contains them; a file holding JSON null leaves ProfileList null, and the loop
                // below then throws into the catch.
                ProfileList = JsonConvert.DeserializeObject<Dictionary<string, SettingProfile>>(settingsProfiles);            

                foreach (var profileName in ProfileList.Keys)
                {
                }
            }
            catch (Exception ex)
            {
                // ProfileList keeps its last assigned value: the defaults if reading or parsing
                // failed, null if the file held JSON null.
                Logger.Instance.Error(className, nameof(LoadProfileList), $"Exception while loading profiles {ex.Message}");
            }
        }

        private void CreateDefaultProfiles()
        {
            // A null localized name skips that default entirely; only the video-call case logs it.
            var profileName = SpeechStrings.SettingProfile_DefaultNameReading;
            if (profileName != null)
            {
                // Applies brightness 80, speaker off, eye-care on and battery saver; the entries
                // whose flag is false are stored but skipped by RestoreSettings.
                SettingProfile readingProfile = new SettingProfile()
                {
                    VolumeSet = false,
                    VolumeValue = 0,
                    BrightnessSet = true,
                    BrightnessValue = 80,
                    SpeakerOnOffSet = true,
                    SpeakerOnOffValue = false,
                    MicrophoneOnOffSet = false,
                    MicrophoneOnOffValue = false,
                    MicrophoneBeamformingSet = false,
                    MicrophoneBeamformingValue = BeamformingController.BeamformingMode.Normal,
                    CameraPrivacySet = false,
                    CameraPrivacyValue = false,
                    EyecareModeSet = true,
                    EyecareModeValue = true,
                    PowerModeSet = true,
                    PowerModeValue = WindowsPowerModeController.PerformanceMode.BatterySaver,
                };
                AddProfile(readingProfile, profileName, false);
            }

            profileName = SpeechStrings.SettingProfile_DefaultNameVideoCall;
            if (profileName != null)
            {
                // Applies volume 60, speaker and microphone on, camera privacy off and eye-care
                // off, leaving brightness, beamforming and power mode alone.
                SettingProfile videoCallProfile = new SettingProfile()
                {
                    VolumeSet = true,
                    VolumeValue = 60,
                    BrightnessSet = false,
                    BrightnessValue = 100,
                    SpeakerOnOffSet = true,
                    SpeakerOnOffValue = true,
                    MicrophoneOnOffSet = true,
                    MicrophoneOnOffValue = true,
                    MicrophoneBeamformingSet = false,
                    MicrophoneBeamformingValue = BeamformingController.BeamformingMode.Normal,
                    CameraPrivacySet = true,
                    CameraPrivacyValue = false,
                    EyecareModeSet = true,
                    EyecareModeValue = false,
                    PowerModeSet = false,
                    PowerModeValue = WindowsPowerModeController.PerformanceMode.BatterySaver, 
                };
                AddProfile(videoCallProfile, profileName, false);
            }  
            else
            {
                Logger.Instance.Error(className, nameof(CreateDefaultProfiles), "Somehow failed to get name for video call default profile");
            }
        }
    }

    /// <summary>
    /// Each setting is a pair: a flag saying whether to apply it and a nullable value, where null
    /// means it was not read or not given.
    /// </summary>
    public class SettingProfile
    {
        public bool VolumeSet { get; set; }
        public int? VolumeValue { get; set; }
        public bool BrightnessSet { get; set; }
        public byte? BrightnessValue { get; set; }
        public bool SpeakerOnOffSet { get; set; }
        public bool? SpeakerOnOffValue { get; set; }
        public bool MicrophoneOnOffSet { get; set; }
        public bool? MicrophoneOnOffValue { get; set; }
        public bool MicrophoneBeamformingSet { get; set; }
        public BeamformingController.BeamformingMode? MicrophoneBeamformingValue { get; set; }
        public bool CameraPrivacySet { get; set; }
        public bool? CameraPrivacyValue { get; set; }
        public bool EyecareModeSet { get; set; }
        public bool? EyecareModeValue { get; set; }
        public bool PowerModeSet { get; set; }
        public WindowsPowerModeController.PerformanceMode? PowerModeValue{ get; set; }
        
        /// <summary>
        /// Every flag starts true, so a snapshot from Create restores each value it managed to
        /// read.
        /// </summary>
        public SettingProfile()
        {
            VolumeSet = true;
            BrightnessSet = true;
            SpeakerOnOffSet = true;
            MicrophoneOnOffSet = true;
            MicrophoneBeamformingSet = true;
            CameraPrivacySet = true;
            EyecareModeSet = true;
            PowerModeSet = true;
        }

        public static SettingProfile Create()
        {
            SettingProfile newSettingProfile = new SettingProfile();
            // Values the device calls cannot supply stay null and are skipped on restore.
            newSettingProfile.ReadCurrentValues();
            return newSettingProfile;
        }

        private void ReadCurrentValues()
        {
            VolumeValue = AudioDevices.GetPlaybackDeviceVolume();
            BrightnessValue = ScreenSettings.GetBrightness();
            SpeakerOnOffValue = AudioDevices.GetPlaybackDeviceOn();
            MicrophoneOnOffValue = AudioDevices.GetMicrophoneOn();
            MicrophoneBeamformingValue = BeamformingController.GetMicBeamforming();
            CameraPrivacyValue = CameraPrivacy.GetCameraPrivacyStatus();
            // Eye-care is not read, so a snapshot from Create never changes night light when
            // restored.
            EyecareModeValue = null;
            PowerModeValue = WindowsPowerModeController.Instance.GetPowerManagementMode();
        }

        /// <summary>
        /// Applies each setting on its own, in a fixed order, only when its value is non-null and
        /// its flag is true. For the Reading default that sets brightness 80, mutes the speaker,
        /// turns night light on and selects battery saver.
        /// </summary>
        public void RestoreSettings()
        {
            if (VolumeValue != null && VolumeSet)
            {
                AudioDevices.SetPlaybackDeviceVolume((int)VolumeValue);
            }
            if (BrightnessValue != null && BrightnessSet)
            {
                ScreenSettings.SetBrightness((byte)BrightnessValue);
            }
            if (SpeakerOnOffValue != null && SpeakerOnOffSet)
            {
                // The stored value means on, so it is inverted for the mute call: true unmutes.
                AudioDevices.SetPlaybackDeviceMute(!(bool)SpeakerOnOffValue);
            }
            if (MicrophoneOnOffValue != null && MicrophoneOnOffSet)
            {
                AudioDevices.MicrophoneToggle((bool)MicrophoneOnOffValue);
            }
            if (MicrophoneBeamformingValue != null && MicrophoneBeamformingSet)
            {
                BeamformingController.TrySetMicBeamforming((BeamformingController.BeamformingMode)MicrophoneBeamformingValue);
            }
            if (CameraPrivacyValue != null && CameraPrivacySet)
            {
                CameraPrivacy.SetCameraPrivacy((bool)CameraPrivacyValue);
            }
            if (EyecareModeValue != null && EyecareModeSet)
            {
                WindowsNightLight.SetNightLight((bool)EyecareModeValue);
            }
            if (PowerModeValue != null && PowerModeSet)
            {
                WindowsPowerModeController.Instance.SetPowerManagementMode((WindowsPowerModeController.PerformanceMode)PowerModeValue);
            }
        }
    }
}
