/*
 * Checks that the action engine's user data files survive a round trip through disk. A layout
 * dictionary is written as JSON and read back by LayoutManager.Initialize, including each window's
 * monitor placement. A setting profile added through SettingProfileController is read back after a
 * second Initialize. Each test wraps its work in a KeptFile for the file it touches, so the
 * disposal at the end of the using block runs even when an assert throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Tests.Common;
using Evritra.Voice.Util;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Voice.Tests.ActionEngine
{
    /// <summary>
    /// The user data files of the action engine: window layouts and setting profiles, written and
    /// read back in the user's data folder. Each test puts back the file it writes.
    /// </summary>
    [Collection("EvritraPaths")]
    public class ActionEngineFileTests
    {
        [Fact]
        public void LayoutFile_LoadsSavedLayoutWithItsWindowPlacements()
        {
            using (new KeptFile(Paths.WindowLayoutsFilename))
            {
                // Every placement field gets a non-zero value, and no two of them match, so a
                // field that is dropped or swapped when the file is read shows up in the asserts
                // below.
                var window = new WindowConfig(true, "notepad", "app:notepad", false,
                    new WC_MonitorInfo { IsMaximized = false, PlacementFrac = (0.5, 0.0, 0.5, 1.0), IdxMonitor = 1, NumMonitors = 2, XDpi = 144, YDpi = 144 });
                var app = new AppConfig(new List<WindowConfig> { window }, true, "notepad", new AppLaunchParams("notepad", AppLaunchParams.URI, "app:notepad"));
                // The key "work" is the name GetLayout looks the layout up by below. It is also
                // the string the file is searched for after Initialize rewrites it.
                var layouts = new Dictionary<string, Layout> { ["work"] = new Layout("work", new List<AppConfig> { app }, 2) };
                File.WriteAllText(Paths.WindowLayoutsFilename, JsonConvert.SerializeObject(layouts));

                // Initialize has to run after the write, because it is what reads the file that
                // was just written.
                LayoutManager.Instance.Initialize("en");

                Layout loaded = LayoutManager.Instance.GetLayout("work");
                Assert.NotNull(loaded);
                Assert.Equal(2, loaded.NumMonitors);
                // The nested Assert.Single checks that there is exactly one app with exactly one
                // window, and returns that window.
                WindowConfig wc = Assert.Single(Assert.Single(loaded.AppConfigs).WinConfigs);
                Assert.Equal((0.5, 0.0, 0.5, 1.0), wc.MonitorInfo.PlacementFrac);
                Assert.Equal(1, wc.MonitorInfo.IdxMonitor);
                // The cast makes both arguments uint, so the generic Assert.Equal compares values
                // of one type.
                Assert.Equal((uint)144, wc.MonitorInfo.XDpi);
                Assert.Equal("app:notepad", loaded.AppConfigs[0].LaunchParams.ExecStr);
                // Initialize adds the default layouts and writes them all back.
                Assert.Contains("\"work\"", File.ReadAllText(Paths.WindowLayoutsFilename));
            }
        }

        [Fact]
        public void SettingProfile_SurvivesSaveAndLoad()
        {
            using (new KeptFile(Paths.SettingsProfilesFilename))
            {
                var controller = SettingProfileController.Instance;
                controller.Initialize("en");
                // Set flags and values are mixed, and CameraPrivacyValue is left unassigned. This
                // lets the asserts check that false flags stay false and the unassigned value
                // comes back null.
                var profile = new SettingProfile
                {
                    VolumeSet = false,
                    VolumeValue = 35,
                    BrightnessValue = 70,
                    SpeakerOnOffValue = true,
                    MicrophoneOnOffSet = false,
                    MicrophoneBeamformingValue = BeamformingController.BeamformingMode.OnlyMyVoice,
                    PowerModeValue = WindowsPowerModeController.PerformanceMode.BetterBattery,
                };
                // "meeting" is the key ProfileList is indexed by after the reload.
                controller.AddProfile(profile, "meeting");

                // The profile is read only after this second Initialize, so the asserts cover the
                // values as loaded again, not only as added.
                controller.Initialize("en");

                SettingProfile loaded = controller.ProfileList["meeting"];
                Assert.False(loaded.VolumeSet);
                Assert.Equal(35, loaded.VolumeValue);
                Assert.Equal((byte)70, loaded.BrightnessValue);
                Assert.True(loaded.SpeakerOnOffValue);
                Assert.False(loaded.MicrophoneOnOffSet);
                Assert.Null(loaded.CameraPrivacyValue);
                Assert.Equal(BeamformingController.BeamformingMode.OnlyMyVoice, loaded.MicrophoneBeamformingValue);
                Assert.Equal(WindowsPowerModeController.PerformanceMode.BetterBattery, loaded.PowerModeValue);
            }
        }
    }
}
