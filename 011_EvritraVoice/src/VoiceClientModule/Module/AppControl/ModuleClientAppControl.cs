/*
 * Parses each app-control message at once but defers the work: ParseMessage picks a closure for
 * the action, then queues it on the controller's dispatcher, so the reply is sent later and the
 * return value only says whether the message was understood. Every closure yields a Reply tuple of
 * status, spoken response and data, which a single ResponseOfOperation call sends together with
 * the action, serial number and target; an exception thrown by the work becomes status 1 with the
 * generic error response. The helpers resolve the target through LocalAppManager or
 * UninstallAppManager and answer status 1 when nothing matches.
 */
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.Common.AppControl;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Threading;

namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    /// <summary>
    /// Handles commands for the "app" service: {"content": {"action", "target", ...}}. Opening apps,
    /// Office files, websites and searches goes to LocalAppManager, listing and uninstalling to
    /// UninstallAppManager (a Store app goes to the UWP uninstall view), and the translation and
    /// dictation switches are raised as controller events. Each action runs on the controller's
    /// dispatcher and sends its own status reply.
    /// </summary>
    internal class ModuleClientAppControl : ModuleClient
    {
        private static string ClassName = typeof(ModuleClientAppControl).Name;

        #region Ctor

        private static ModuleClientAppControl _sInstance;
        private static object _sLock = new object();

        private ModuleClientAppControl()
        {
            // Type tags every reply this client sends through ResponseOfOperation.
            Type = ServiceType.AppControl;
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet, and the
        /// second null check inside it keeps two racing threads from each creating one.
        /// </summary>
        public static ModuleClientAppControl Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ModuleClientAppControl();
                        }
                    }
                }
                return _sInstance;
            }
        }
        #endregion

        /// <summary>
        /// Returns false only for bad JSON or a missing action; an unknown action gets a failure
        /// reply and returns true, as the other module clients do.
        /// </summary>
        public override bool ParseMessage(string message, ushort serialNum)
        {
            Logger.Instance.Info(ClassName, "ParseMessage", "Begin, message is: {0}", message);
            try
            {
                // A message without content yields a null action and returns false below;
                // malformed JSON throws and is caught by the outer catch, which also returns
                // false.
                JToken content = JObject.Parse(message)["content"];
                string action = content?["action"]?.ToString();
                if (string.IsNullOrEmpty(action))
                {
                    Logger.Instance.Error(ClassName, "ParseMessage", "Parse Failed! action==null");
                    return false;
                }
                // Read once here; the closures use it and the final reply echoes it back as the
                // target.
                string target = content["target"]?.ToString();

                // The closures capture target, file and action; nothing in them runs until the
                // dispatcher takes the queued work.
                Func<Tuple<int, string, string>> work;
                switch (action)
                {
                    case "OpenApp":
                        work = () => OpenApp(target);
                        break;
                    case "OpenOfficeFile":
                        string file = content["file"]?.ToString();
                        work = () => OpenOfficeFile(target, file);
                        break;
                    case "OpenWebsite":
                        // Website and search report success whenever the call returns; only an
                        // exception turns them into a failure reply.
                        work = () => { LocalAppManager.OpenWebsite(target); return Reply(0, string.Format(SpeechStrings.AppLaunch_Launch, target)); };
                        break;
                    case "Search":
                        work = () => { LocalAppManager.OpenSearch(target); return Reply(0, string.Format(SpeechStrings.Search_Launch, target)); };
                        break;
                    case "HasActivedVideo":
                        // The data field carries the bool as text, "True" or "False", with an
                        // empty spoken response.
                        work = () => Reply(0, "", LocalAppManager.Instance.HasActivedVideo().ToString());
                        break;
                    case "GetUninstallApps":
                        work = () => GetUninstallApps(target);
                        break;
                    case "UninstallApp":
                        work = () => UninstallApp(target);
                        break;
                    case "StartTranslation":
                    case "StopTranslation":
                        // One closure serves both actions; the action name picks the direction, so
                        // StopTranslation passes false to the controller.
                        work = () => { bool start = action == "StartTranslation"; VoiceClientModuleController.Instance.TranslationEventExecute(start); return Reply(0, start ? SpeechStrings.Translation_On : SpeechStrings.Translation_Off); };
                        break;
                    case "StartDictation":
                    case "StopDictation":
                        work = () => { bool start = action == "StartDictation"; VoiceClientModuleController.Instance.DictationEventExecute(start); return Reply(0, start ? SpeechStrings.Dictation_On : SpeechStrings.Dictation_Off); };
                        break;
                    default:
                        // The unsupported reply goes out at once on the calling thread, with the
                        // action itself as target, before any queued work has run.
                        ResponseOfOperation(Type, action, 1, serialNum, action, SpeechStrings.Unsupported);
                        Logger.Instance.Info(ClassName, "ParseMessage", "End, unsupported action {0}", action);
                        return true;
                }

                // BeginInvoke returns immediately, so ParseMessage reports true before the work
                // has run; queued actions run in order at Normal priority.
                VoiceClientModuleController.Instance.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Tuple<int, string, string> result;
                    try
                    {
                        result = work();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ClassName, action, "Failed for {0}", ex.Message);
                        result = Reply(1, SpeechStrings.ErrorResponse);
                    }
                    // Item3 is the data field, empty except for HasActivedVideo and a successful
                    // GetUninstallApps.
                    ResponseOfOperation(Type, action, result.Item1, serialNum, target, result.Item2, result.Item3);
                }));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseMessage", "Failed for {0}", ex.Message);
                // Only parsing and queuing failures end here; errors inside the queued work happen
                // later and are handled by the inner catch.
                return false;
            }

            Logger.Instance.Info(ClassName, "ParseMessage", "End");
            return true;
        }

        /// <summary>
        /// Status (0 done, 1 failed), spoken response and data of one reply.
        /// </summary>
        private static Tuple<int, string, string> Reply(int status, string response, string data = "")
        {
            return Tuple.Create(status, response, data);
        }

        private Tuple<int, string, string> OpenApp(string target)
        {
            LocalAppItem app = LocalAppManager.Instance.GetAppItemPriority(target);
            if (app == null)
            {
                return Reply(1, SpeechStrings.AppLaunch_AppNonexist);
            }

            // Office rows hold the token "PPT" instead of a path, which Launch has no branch for.
            bool launched = app.Type == AppType.Office ? LocalAppManager.OpenOfficeApp(OfficeFileType.MSPowerpoint) : LocalAppManager.Launch(app);
            // Both replies name the app by its stored Name rather than the spoken target.
            return launched ? Reply(0, string.Format(SpeechStrings.AppLaunch_Launch, app.Name)) : Reply(1, string.Format(SpeechStrings.AppLaunch_NoLaunch, app.Name));
        }

        /// <summary>
        /// The target names the Office app ("word", "excel", "ppt"/"powerpoint"); without a file
        /// the app opens empty.
        /// </summary>
        private Tuple<int, string, string> OpenOfficeFile(string target, string file)
        {
            OfficeFileType type;
            // Matching ignores case; a null or unknown target falls to default and replies
            // Unsupported without opening anything.
            switch (target?.ToLower())
            {
                case "word":
                    type = OfficeFileType.MSWord;
                    break;
                case "excel":
                    type = OfficeFileType.MSExcel;
                    break;
                case "ppt":
                case "powerpoint":
                    type = OfficeFileType.MSPowerpoint;
                    break;
                default:
                    return Reply(1, SpeechStrings.Unsupported);
            }

            bool result = LocalAppManager.OpenOfficeFile(type, file);
            // Example: target "word" with no file gives a reply naming "word"; with file
            // "report.docx" the reply names the file.
            string name = string.IsNullOrEmpty(file) ? target : file;
            return result ? Reply(0, string.Format(SpeechStrings.FileLaunch_Launch, name)) : Reply(1, string.Format(SpeechStrings.FileLaunch_NoLaunch, name));
        }

        /// <summary>
        /// Replies with the display names of the installed apps matching the target, as a JSON
        /// array in data.
        /// </summary>
        private Tuple<int, string, string> GetUninstallApps(string target)
        {
            var items = UninstallAppManager.Instance.GetAllUninstallAppItem(target);
            // A null result and an empty list get the same reply.
            if (items == null || items.Count == 0)
            {
                return Reply(1, SpeechStrings.Application_Uninstall_No_Associate);
            }
            // Store apps are listed by ActualAppName and others by DisplayName, the same name
            // UninstallApp reports.
            var names = items.Select(x => x.Type == AppType.UWP ? x.ActualAppName : x.DisplayName).ToList();
            // The spoken response is empty; the names travel in data as a JSON array such as
            // ["A","B"].
            return Reply(0, "", JsonConvert.SerializeObject(names));
        }

        private Tuple<int, string, string> UninstallApp(string target)
        {
            // Unlike GetUninstallApps, this resolves the target to a single item.
            UninstallAppItem item = UninstallAppManager.Instance.GetUninstallAppItem(target);
            if (item == null)
            {
                return Reply(1, SpeechStrings.Application_Uninstall_No_Associate);
            }

            string name = item.Type == AppType.UWP ? item.ActualAppName : item.DisplayName;
            if (item.Type == AppType.UWP)
            {
                // A Store app is removed through the uninstall view, which asks the user first.
                VoiceClientModuleController.Instance.UninstallApp(item);
                // Success here means the uninstall view was opened, not that the app was removed.
                return Reply(0, string.Format(SpeechStrings.Application_Uninstall_Open_Success, name));
            }

            // Other apps go straight to the manager's Uninstall; its bool picks the Open_Success
            // or Open_Failure reply.
            return UninstallAppManager.Uninstall(item) ? Reply(0, string.Format(SpeechStrings.Application_Uninstall_Open_Success, name)) : Reply(1, string.Format(SpeechStrings.Application_Uninstall_Open_Failure, name));
        }
    }
}
