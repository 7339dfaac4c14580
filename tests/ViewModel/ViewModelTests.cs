using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.Translator;
using Xunit;

namespace Evritra.Voice.Tests.ViewModel
{
    /// <summary>
    /// The main client's view models, without WPF windows: the service's content for each view
    /// model, the translator's handling of the speech service's results, the transcript files, and
    /// the account service's token check.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// A folder of this test's own: the save path is a folder inside it, and every file the
        /// view models write lands inside it too (on Linux the "\" in their paths is no separator,
        /// so they write next to the save path).
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evritra-vm-" + Guid.NewGuid().ToString("N"));
        private readonly string _userSavePath = ClientConfigManager.Instance.Read("setting", "Setting_TranslateSavePath");

        public ViewModelTests()
        {
            string savePath = Path.Combine(_root, "save");
            Directory.CreateDirectory(savePath);
            ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath = savePath;
        }

        public void Dispose()
        {
            ClientConfigManager.Instance.Write("setting", "Setting_TranslateSavePath", _userSavePath);
            Directory.Delete(_root, true);
        }

        public static IEnumerable<object[]> ContentMessages()
        {
            // The forecast rows take their icons from the WPF theme, which Mono cannot load, so the
            // weather reply carries the observed weather only.
            yield return new object[] { ServiceType.TP_WEATHER,
                "{\"reply\":\"北京今天晴\",\"date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\",\"city\":\"北京\",\"air\":{\"pm25\":\"35\"},\"observe\":{\"temperature\":\"5\",\"humidity\":\"40\"},\"forecast7d\":[]}",
                (Func<VoiceViewModelBase, string>)(vm => { var w = (WeatherViewModel)vm; return w.City + "|" + w.PM25 + "|" + w.CurrentTem + "|" + w.Humidity + "|" + w.WeatherForecast.Count + "|" + w.ShowWeatherInfo; }),
                "北京|35|5|40|0|True" };
            yield return new object[] { ServiceType.TP_WIKI,
                "{\"title\":\"Evritra\",\"webEntry\":\"https://wiki.example/Evritra\",\"content\":\"{\\\"summary\\\":\\\"A Maker\\\",\\\"firstimg\\\":\\\"https://img.example/1.png\\\"}\"}",
                (Func<VoiceViewModelBase, string>)(vm => { var w = (WikiViewModel)vm; return w.WikiTitle + "|" + w.WikiAddressUri + "|" + w.WikiContent + "|" + w.WikiBriefImageSource; }),
                "evritra|https://wiki.example/evritra|a maker|https://img.example/1.png" };
            yield return new object[] { ServiceType.Dialogue, "{\"type\":\"ASR\",\"text\":\"打开蓝牙\"}",
                (Func<VoiceViewModelBase, string>)(vm => ((DialogViewModel)vm).DialogType + "|" + vm.RecognizeString), "Recognize|打开蓝牙" };
            yield return new object[] { ServiceType.Dialogue, "{\"type\":\"common\",\"text\":\"，好的，\"}",
                (Func<VoiceViewModelBase, string>)(vm => ((DialogViewModel)vm).DialogType + "|" + vm.ResponseString), "Response|好的" };
            yield return new object[] { ServiceType.Help, "{}",
                (Func<VoiceViewModelBase, string>)(vm => ((HelpViewModel)vm).UIDisplayList.Distinct().Count().ToString()), "2" };
            yield return new object[] { ServiceType.Url, "{\"url\":\"https://help.example/q\",\"reply\":\"请看 https://help.example/q\",\"showurl\":\"True\"}",
                (Func<VoiceViewModelBase, string>)(vm => { var u = (UrlDialogViewModel)vm; return u.Content + "|" + u.Url + "|" + u.ShowUrl + "|" + u.UrlAutoRun; }),
                "请看 |https://help.example/q|True|False" };
            yield return new object[] { ServiceType.KGMusic, "{\"type\":\"appuncompatible\"}",
                (Func<VoiceViewModelBase, string>)(vm => vm.ResponseString + "|" + ((KGMusicViewModel)vm).TailString), "您的音乐播放器不支持语音命令，请点击|安装应用" };
        }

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

            Assert.Equal(type, viewModel.ModelServiceType);
            Assert.True(viewModel.ParseMessage(content));
            Assert.Equal(expected, shown(viewModel));
        }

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
        public void Translator_KeepsEachSentenceUntilItEnds_AndWritesItToTheTranscript()
        {
            // The constructor and the event handler go through the WPF dispatcher, which Mono
            // lacks: the view model is made without them and given the results the handler passes
            // on.
            var translator = (TranslateViewModel)FormatterServices.GetUninitializedObject(typeof(TranslateViewModel));
            translator.TranslateItems = new ObservableCollection<TranslateItem>();
            translator.CurrentTranslateItem = new TranslateItem();
            translator.SaveTranslateFilePath = ViewModelFilesHelper.Instance.GetTranscribeSaveFileName("Translator");
            translator.EngineStateForUser = SpeechEngineStateEnum.Started;
            MethodInfo onResult = typeof(TranslateViewModel).GetMethod("ProcessTranslateData", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<string, string, string, bool> push = (id, source, target, end) => onResult.Invoke(translator, new object[]
            {
                new ServiceTranslationEventArgs { Type = SpeechServiceEventType.TranslationResult, SentenceId = id, SourceText = source, TargetText = target, IsEnd = end }
            });

            push("s1", "你好", "hello", false);
            push("s1", "你好世界", "", false);
            Assert.Empty(translator.TranslateItems);
            Assert.Equal("hello", translator.CurrentTranslateItem.TargetText);

            push("s1", "你好世界", "hello world", true);
            push("s2", "再见", "bye", false);
            push("s1", "你好", "late", false);

            Assert.StartsWith(_root, translator.SaveTranslateFilePath);
            Assert.Equal("hello world", Assert.Single(translator.TranslateItems).TargetText);
            Assert.Equal("s2", translator.CurrentTranslateItem.SentenceId);
            Assert.Equal(new[] { "你好世界", "hello world" }, File.ReadAllLines(translator.SaveTranslateFilePath + ".txt").Skip(1).ToArray());

            translator.EngineStateForUser = SpeechEngineStateEnum.Stopping;
            push("s2", "再见了", "goodbye", true);
            Assert.Equal("bye", translator.CurrentTranslateItem.TargetText);
        }

        [Fact]
        public void FilesHelper_SavesTheTranscriptInTheTranslateSavePath()
        {
            var items = new ObservableCollection<TranslateItem>
            {
                new TranslateItem { SourceText = "一", TargetText = "one" },
                new TranslateItem { SourceText = "二", TargetText = "two" },
            };

            Assert.True(ViewModelFilesHelper.Instance.SaveFile(items, out string saved, out string message));

            Assert.StartsWith(ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath, saved);
            Assert.Equal(new[] { "一", "二", "one", "two" }, File.ReadAllLines(saved + "_Contrast.txt"));
            Assert.Equal(new[] { "一", "one", "二", "two" }, File.ReadAllLines(saved + "_Mixed.txt"));
        }

        [Fact]
        public async Task AccountService_IsAskedOnlyWithAToken()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/accountInfo/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var headers = new List<string>();
            var serving = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    lock (headers) { headers.Add(context.Request.Headers["Authorization"]); }
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("[{\"serviceId\":\"1\",\"balList\":[]}]");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            // The account service is reached on this machine: its address is pointed here.
            CuiRequestAgent.LoadUrlAliPrd();
            typeof(CuiRequestAgent).GetField("_urlAccountInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, url);
            try
            {
                CuiRequestAgent.CuiToken = null;
                Assert.Null(await CuiRequestAgent.GetAccountInformation());
                Assert.Empty(headers);

                CuiRequestAgent.CuiToken = "token-1";
                Assert.Contains("\"serviceId\":\"1\"", await CuiRequestAgent.GetAccountInformation());
                Assert.Equal(new[] { "Bearer token-1" }, headers);
            }
            finally
            {
                CuiRequestAgent.CuiToken = null;
                listener.Stop();
                listener.Close();
            }
        }
    }
}
