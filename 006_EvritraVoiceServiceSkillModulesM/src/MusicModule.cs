/*
 * Gates music requests on a packaged music app before the client runs them. PreCheckExecute
 * returns true to let handling go on, or false with a filled result. A request whose Module equals
 * "Music" launches the app and needs it to be installed; any other request needs its process to be
 * running. The helper methods check the installed package through NativeWrapper and the running
 * processes by name.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class MusicModule : ClientHandledSkillModule
    {
        /// <summary>
        /// Source name used in log calls.
        /// </summary>
        private protected const string ClassName = "MusicModule";

        public override string ModuleName => "Music";

        public override List<string> ModuleIntents => new List<string>
        {
            "PlayMusic",
        };

        /// <summary>
        /// Playback and list commands, listed separately from PlayMusic.
        /// </summary>
        public override List<string> ControlIntents => new List<string>
        {
            "Play",
            "Resume",
            "Pause",
            "Stop",
            "Exit",
            "Next",
            "Previous",
            "AddToFavoriteList",
            "RemoveFromFavoriteList",
            "RepeatOn",
            "LoopOn",
            "ShuffleOn",
        };

        protected override bool PreCheckExecute(DCCSResponseData dccsData, out SkillModuleResult skillResult)
        {
            bool isLaunchApp = false;
            // Starts empty; it is only filled on the false paths.
            skillResult = new SkillModuleResult();

            // Case-insensitive match of the request's module against ModuleName.
            if (dccsData.Module.Equals(ModuleName, StringComparison.OrdinalIgnoreCase))
            {
                isLaunchApp = true;
            }

            if (isLaunchApp)// open app
            {
                if (IsKugouAvailable() != AppStatusType.Availiable)
                {
                    // Tells the prompt widget that the app is not installed.
                    Dictionary<string, object> entityValuesDictionary = new Dictionary<string, object>
                    {
                        {"Music", "appnotinstalled"},
                    };

                    skillResult.Response = SpeechStrings.KuGOMusic_NoInstallApp;
                    // The reply is not shown but still spoken, since TTSType is Play, and the
                    // Music_Prompt action carries the flag and the request.
                    skillResult.ShowResponse = false;
                    skillResult.Result = ProcessResult.Failure;
                    skillResult.TTSType = SkillTTSType.Play;
                    skillResult.Action = new SkillResultActionData
                    {
                        ActionName = "Music_Prompt",
                        ActionData = JsonConvert.SerializeObject(new WidgetData
                        {
                            EntityValues = entityValuesDictionary,
                            DCCSResponse = dccsData
                        })
                    };
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (!IsKugouRunning())
                {
                    // Formatted with the request's action, then the Music_Deactive action is
                    // returned with Failure.
                    skillResult.Response = string.Format(SpeechStrings.KuGOMusic_NoPlay, dccsData.Action);
                    skillResult.Result = ProcessResult.Failure;
                    skillResult.Action = new SkillResultActionData
                    {
                        ActionName = "Music_Deactive"
                    };
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private bool IsKugouRunning()
        {
            // GetProcessesByName returns an empty array when no process matches, so the length
            // test decides the result.
            Process[] processes = Process.GetProcessesByName("kugou");
            if ((processes == null) || (processes.Length == 0))
            {
                return false;
            }

            return true;
        }

        private AppStatusType IsKugouAvailable()
        {
            if (!IsKugouInstalled())
            {
                return AppStatusType.UnAvailiable;
            }

            return AppStatusType.Availiable;
        }

        private bool IsKugouInstalled()
        {
            try
            {
                Logger.Instance.Info(ClassName, nameof(IsKugouInstalled), "Entery IsKugouInstalled");
                // Package identity string is passed unchanged to NativeWrapper.
                return NativeWrapper.IsUwpAppInstalled("B5504E89.UWP_x4jnea0mfqbwc");
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated as not installed, falling to the false
                // return.
                Logger.Instance.Error(ClassName, nameof(IsKugouInstalled), $"Exception={ex.Message}");
            }

            return false;
        }
    }
}
