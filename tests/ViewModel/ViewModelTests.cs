/*
 * Drives the client's view models through the shared singletons they talk to, with no windows
 * open. Every test gets a fresh instance: the constructor points the translate save path at a new
 * temp folder, and Dispose writes the original config entry back and deletes the folder. One
 * theory feeds each view model a service message and compares the properties it shows. Further
 * tests refuse bad content, write transcript files, join a meeting, and route an uninstall request
 * through the module controller to the Store-app view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Xunit;

namespace Evritra.Voice.Tests.ViewModel
{
    /// <summary>
    /// The main client's view models, without WPF windows: the service's content for each view
    /// model, the transcript files, the meeting join and the Store-app uninstall view.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// A folder of this test's own: the save path is a folder inside it, and every file the
        /// view models write lands inside it too (on Linux the "\" in their paths is no separator,
        /// so they write next to the save path).
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evritra-vm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read as a field initializer, so it runs before the constructor changes the save path and
        /// Dispose can restore the setting to this value.
        /// </summary>
        private readonly string _userSavePath = ClientConfigManager.Instance.Read("setting", "Setting_TranslateSavePath");

        public ViewModelTests()
        {
            // Keeping the save folder inside _root means the one recursive delete in Dispose also
            // removes every transcript the tests wrote.
            string savePath = Path.Combine(_root, "save");
            Directory.CreateDirectory(savePath);
            ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath = savePath;
        }

        public void Dispose()
        {
            ClientConfigManager.Instance.Write("setting", "Setting_TranslateSavePath", _userSavePath);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each row holds a service type, the raw message, a projection that joins the shown
        /// properties with "|", and the expected joined string. The projection casts to the
        /// concrete view model that Create builds for that type.
        /// </summary>
        public static IEnumerable<object[]> ContentMessages()
        {
            // The forecast rows take their icons from the WPF theme, which Mono cannot load, so the
            // weather reply carries the observed weather only.
            yield return new object[] { ServiceType.TP_WEATHER,
                "{\"reply\":\"北京今天晴\",\"date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\",\"city\":\"北京\",\"air\":{\"pm25\":\"35\"},\"observe\":{\"temperature\":\"5\",\"humidity\":\"40\"},\"forecast7d\":[]}",
                (Func<VoiceViewModelBase, string>)(vm => { var w = (WeatherViewModel)vm; return w.City + "|" + w.PM25 + "|" + w.CurrentTem + "|" + w.Humidity + "|" + w.WeatherForecast.Count + "|" + w.ShowWeatherInfo; }),
                "北京|35|5|40|0|True" };
            // The content field is itself an escaped JSON string, so the view model has to parse
            // it a second time. The expected title and summary are lower case ("Evritra" becomes
            // "evritra"), while both URLs keep their case.
            yield return new object[] { ServiceType.TP_WIKI,
                "{\"title\":\"Evritra\",\"webEntry\":\"https://wiki.example/Evritra\",\"content\":\"{\\\"summary\\\":\\\"A Maker\\\",\\\"firstimg\\\":\\\"https://img.example/1.png\\\"}\"}",
                (Func<VoiceViewModelBase, string>)(vm => { var w = (WikiViewModel)vm; return w.WikiTitle + "|" + w.WikiAddressUri + "|" + w.WikiContent + "|" + w.WikiBriefImageSource; }),
                "evritra|https://wiki.example/Evritra|a maker|https://img.example/1.png" };
            yield return new object[] { ServiceType.Dialogue, "{\"type\":\"ASR\",\"text\":\"打开蓝牙\"}",
                (Func<VoiceViewModelBase, string>)(vm => ((DialogViewModel)vm).DialogType + "|" + vm.RecognizeString), "Recognize|打开蓝牙" };
            // The reply "，好的，" is expected to show as "好的", with the full-width commas at both
            // ends stripped.
            yield return new object[] { ServiceType.Dialogue, "{\"type\":\"common\",\"text\":\"，好的，\"}",
                (Func<VoiceViewModelBase, string>)(vm => ((DialogViewModel)vm).DialogType + "|" + vm.ResponseString), "Response|好的" };
            // An empty object is still accepted. The help list is expected to hold two distinct
            // entries.
            yield return new object[] { ServiceType.Help, "{}",
                (Func<VoiceViewModelBase, string>)(vm => ((HelpViewModel)vm).UIDisplayList.Distinct().Count().ToString()), "2" };
            // The URL is cut out of the reply but the space before it is kept, giving "请看 ".
            // ShowUrl reads the string "True", and UrlAutoRun stays false.
            yield return new object[] { ServiceType.Url, "{\"url\":\"https://help.example/q\",\"reply\":\"请看 https://help.example/q\",\"showurl\":\"True\"}",
                (Func<VoiceViewModelBase, string>)(vm => { var u = (UrlDialogViewModel)vm; return u.Content + "|" + u.Url + "|" + u.ShowUrl + "|" + u.UrlAutoRun; }),
                "请看 |https://help.example/q|True|False" };
            yield return new object[] { ServiceType.KGMusic, "{\"type\":\"appuncompatible\"}",
                (Func<VoiceViewModelBase, string>)(vm => vm.ResponseString + "|" + ((KGMusicViewModel)vm).TailString), "您的音乐播放器不支持语音命令，请点击|安装应用" };
        }

        /// <summary>
        /// Any type not listed, KGMusic included, falls through to a KGMusicViewModel.
        /// </summary>
        private static VoiceViewModelBase Create(ServiceType type)
        {
            switch (type)
            {
                case ServiceType.TP_WEATHER: return new WeatherViewModel();
                case ServiceType.TP_WIKI: return new WikiViewModel();
                case ServiceType.Dialogue: return new DialogViewModel();
                case ServiceType.Help: return new HelpViewModel();
                case ServiceType.Url: return new UrlDialogViewModel();
                default: return new KGMusicViewModel();
            }
        }

        [Theory]
        [MemberData(nameof(ContentMessages))]
        public void EachViewModel_ParsesTheContentOfItsServiceType(ServiceType type, string content, Func<VoiceViewModelBase, string> shown, string expected)
        {
            VoiceViewModelBase viewModel = Create(type);

            // The view model reports its own service type before any message is parsed.
            Assert.Equal(type, viewModel.ModelServiceType);
            Assert.True(viewModel.ParseMessage(content));
            Assert.Equal(expected, shown(viewModel));
        }

        /// <summary>
        /// Each row drops fields or uses a type or format that the accepting rows had. ParseMessage
        /// must return false without throwing, even on text that is not JSON.
        /// </summary>
        [Theory]
        [InlineData(ServiceType.TP_WEATHER, "{\"city\":\"北京\",\"observe\":{\"temperature\":\"5\"}}")]
        [InlineData(ServiceType.TP_WIKI, "{\"webEntry\":\"https://wiki.example/x\"}")]
        [InlineData(ServiceType.Dialogue, "{\"type\":\"music\",\"text\":\"x\"}")]
        [InlineData(ServiceType.Url, "not json")]
        public void ViewModels_RefuseContentTheyCannotShow(ServiceType type, string content)
        {
            Assert.False(Create(type).ParseMessage(content));
        }

        [Fact]
        public void FilesHelper_SavesTheTranscriptInTheTranslateSavePath()
        {
            var items = new ObservableCollection<TranslateItem>
            {
                new TranslateItem { SourceText = "一", TargetText = "one" },
                new TranslateItem { SourceText = "二", TargetText = "two" },
            };

            // The saved value is a path prefix; the two transcripts are that prefix plus a suffix.
            Assert.True(ViewModelFilesHelper.Instance.SaveFile(items, out string saved, out string message));

            Assert.StartsWith(ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath, saved);
            // Contrast lists all source lines, then all target lines: 一, 二, one, two. Mixed
            // interleaves each pair: 一, one, 二, two.
            Assert.Equal(new[] { "一", "二", "one", "two" }, File.ReadAllLines(saved + "_Contrast.txt"));
            Assert.Equal(new[] { "一", "one", "二", "two" }, File.ReadAllLines(saved + "_Mixed.txt"));
        }

        [Fact]
        public void JoiningAMeeting_WithNoLyncClientRunning_AsksToChooseAgain_AndOpensTheMeetingTranslator()
        {
            var spoken = new List<string>();
            var views = new List<ChangeViewEventArgs>();
            // Both handlers only record what the view model sends through the manager's events.
            Action<string, MessageCallback> speak = (text, callback) => spoken.Add(text);
            Action<ChangeViewEventArgs> show = views.Add;
            ViewModelManager.Instance.TextSpeechStartEvent += speak;
            ViewModelManager.Instance.ChangeViewEvent += show;
            try
            {
                // With no meeting client running, the command speaks a request to choose again. It
                // still switches to the translator in Meeting mode.
                new AppointmentViewModel().JoinMeetingCommand.Execute(new LyncMeetingInfo { OnlineMeetingUrl = "https://meet.example/1", IsLyncMetting = true });
            }
            finally
            {
                // The handlers are removed in finally because the manager is shared with every
                // other test, even when Execute throws.
                ViewModelManager.Instance.TextSpeechStartEvent -= speak;
                ViewModelManager.Instance.ChangeViewEvent -= show;
            }

            Assert.Equal(new[] { "您选择的不是Lync会议，请重新选择！" }, spoken);
            // Assert.Single fails on zero or several view changes and returns the only one.
            ChangeViewEventArgs view = Assert.Single(views);
            Assert.Equal(ViewType.Translator, view.ToView);
            Assert.Equal(E_TranslatorMode.Meeting, view.Data);
        }

        [Fact]
        public void UninstallingAStoreApp_ShowsItInTheUninstallView_AndADesktopAppDoesNot()
        {
            var viewModel = new UWPUninstallViewModel();
            var shown = new List<object>();
            // Only Show events are collected, so other event types from the view model don't
            // affect the count.
            viewModel.ViewModelEvent += (sender, e) => { if (e.Type == UWPUninstallViewModelEventType.Show) shown.Add(e.Args); };
            var app = new UninstallAppItem { Type = AppType.UWP, ActualAppName = "Maps", PackageFamilyName = "Microsoft.WindowsMaps_8wekyb3d8bbwe" };

            // The desktop uninstall goes first, so a Show it wrongly raised would make the later
            // Single check fail.
            VoiceClientModuleController.Instance.UninstallApp(new UninstallAppItem { Type = AppType.Desktop, DisplayName = "Notepad++" });
            VoiceClientModuleController.Instance.UninstallApp(app);

            // Assert.Same checks that the exact item handed to the controller reached the view
            // model, not a copy.
            Assert.Same(app, Assert.Single(shown));
            Assert.Equal("Maps", viewModel.ActualAppName);
        }
    }
}
