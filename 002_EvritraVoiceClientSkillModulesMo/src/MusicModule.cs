/*
 * Turns music intents into kugou-uwp URIs and launches them through KugouLauncher. For PlayMusic,
 * ParseArgumentsFromDCCSResponseData flattens the NLP properties into key/value pairs and sorts
 * the request into a CombinType based on which of the singer, album and song keys appeared.
 * BuildMusicCmd then maps that type to a search URI and a spoken feedback line. Control intents
 * such as Play, Pause or Next go through BuildCommonCmd to fixed playcontrol URIs. Both paths
 * block on the async launch and report Ok with the feedback, Fail with KuGOMusic_NoPlay, or
 * NotSupported when no URI could be built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.Applications;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// Handles Kugou Music
    /// Launch uri and send instructions to the music app.
    /// </summary>
    internal class MusicModule : ClientSkillModule
    {
        private protected const string ClassName = "MusicModule";

        /// <summary>
        /// Records which of the singer, album and song keys a request carried. The parser always
        /// replaces Unknown with another value. Style is the catch-all: it covers requests with
        /// none of the three name keys but some other parameter, and requests with all three.
        /// </summary>
        public enum CombinType
        {
            Unknown,
            AnySong,
            SingerName,
            AlbumName,
            SongName,
            SongNameAndSingerName,
            SongNameAndAlbumName,
            AlbumNameAndSingerName,
            Style,
        }

        /// <summary>
        /// Specifies a short one-word or two-word name for this module
        /// </summary>
        public override string ModuleName => "Music";

        /// <summary>
        /// Create a skill module 
        /// </summary>
        /// <param name="dccsData">The DCCSResponseData</param>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // The KuGOMusic Module doesn't create anything. 
            // It just launches a built uri in the music app.
        }

        /// <summary>
        /// Executes the response for the command
        /// </summary>
        /// <param name="dccsData">The DCCSResponseData</param>
        /// <returns>SkillModuleResult</returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();

            // Matches the action by exact, case-sensitive comparison, and only "PlayMusic" is
            // handled.
            switch (dccsData.Action)
            {
                case "PlayMusic":
                    string uri;
                    string strSpeech;

                    if (BuildMusicCmd(dccsData, out uri, out strSpeech))
                    {
                        bool isSucceed = false;
                        // The lambda writes isSucceed, and it is read only after Wait returns, so
                        // the launch outcome is known before the reply is chosen.
                        Task.Run(async () =>
                        {
                            isSucceed = await KugouLauncher.LaunchUriAsyncEx(uri);
                        }).Wait();

                        if (isSucceed)
                        {
                            Logger.Instance.Info(ClassName, nameof(ExecuteResponse), "ExecuteResponse is OK");
                            result.Response = strSpeech;
                            result.Result = ProcessResult.Ok;
                        }
                        else
                        {
                            Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Can not open KuGou player.");
                            // The failure reply speaks the decoded keyword taken from the URI that
                            // was built. For a singer "Blue Sky", the URI holds keyword=Blue+Sky
                            // and the reply says "Blue Sky". For AnySong it says "rank".
                            result.Response = string.Format(SpeechStrings.KuGOMusic_NoPlay, HttpUtility.ParseQueryString(new Uri(uri).Query)["keyword"]);
                            result.Result = ProcessResult.Fail;
                        }
                    }
                    else
                    {
                        Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to find required Action: " + dccsData.Action);
                        // BuildMusicCmd returns false when the parsed type matches no branch, or when
                        // a Style request carries no usable word or name.
                        // This gives the same NotSupported reply as an unknown action.
                        result.Response = SpeechStrings.Unsupported;
                        result.Result = ProcessResult.NotSupported;
                    }
                    break;
                default:
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to find required Action: " + dccsData.Action);
                    result.Response = SpeechStrings.Unsupported;
                    result.Result = ProcessResult.NotSupported;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Control common intents like Play, Stop, Exit and Skip to other music/enhance intent .etc.
        /// </summary>
        protected override void CreateResponse_ControlIntents(DCCSResponseData dccsData)
        {
            // Nothing to create; ExecuteResponse_ControlIntents() does it all...
        }

        /// <summary>
        /// Follows the same launch-and-report pattern as PlayMusic, but the URI comes from the
        /// action name alone. On failure the reply is formatted with the action name rather than a
        /// search keyword.
        /// </summary>
        protected override SkillModuleResult ExecuteResponse_ControlIntents(DCCSResponseData dccsData)
        {
            string uri;
            string strSpeech;
            SkillModuleResult result = new SkillModuleResult();

            // Returns false only for actions missing from the switch in BuildCommonCmd, and those
            // are answered NotSupported.
            if (BuildCommonCmd(dccsData.Action, out uri, out strSpeech))
            {
                bool isSucceed = false;
                Task.Run(async () =>
                {
                    isSucceed = await KugouLauncher.LaunchUriAsyncEx(uri);
                }).Wait();

                if (isSucceed)
                {
                    Logger.Instance.Info(ClassName, nameof(ExecuteResponse), "ExecuteResponse_ControlIntents is OK");
                    result.Response = strSpeech;
                    result.Result = ProcessResult.Ok;
                }
                else
                {
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Can not control KuGou command.");
                    result.Response = string.Format(SpeechStrings.KuGOMusic_NoPlay, dccsData.Action);
                    result.Result = ProcessResult.Fail;
                }
            }
            else
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to find required Action: " + dccsData.Action);
                result.Response = SpeechStrings.Unsupported;
                result.Result = ProcessResult.NotSupported;
            }
            return result;
        }

        /// <summary>
        /// Uses properties from NLP to build PlayMusic uri command for Kugou.
        /// </summary>
        /// <param name="dccsData">The DCCSResponseData</param>
        /// <param name="feedback">The string of["KuGOMusic_Playing", "KuGOMusic_Singer", "KuGOMusic_Singer", "KuGOMusic_Album", "KuGOMusic_SongAndSing", "KuGOMusic_AlbumAndSong", "KuGOMusic_AlbumAndSing", "KuGOMusic_RandomPlaying"]</param>
        /// <param name="command">The command built to control window manager.</param>
        private bool BuildMusicCmd(DCCSResponseData dccsData, out string command, out string feedback)
        {
            // These defaults remain on a false return. ExecuteResponse ignores the outputs in that
            // case and speaks Unsupported instead.
            command = "";
            feedback = string.Format(SpeechStrings.KuGOMusic_NoPlay, dccsData.Action);
            var data = ParseArgumentsFromDCCSResponseData(dccsData.Properties);

            // The type checks below are exclusive, because the parser assigns exactly one
            // CombinType per request.
            if (data.type == CombinType.AnySong)
            {
                feedback = SpeechStrings.KuGOMusic_RandomPlaying;
                // Used only when the request carried no property values at all. It plays the fixed
                // keyword "rank".
                command = String.Format("kugou-uwp://play/?keyword=rank");
                return true;
            }

            if (data.type == CombinType.SingerName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_Singer, (data.singerName));
                // UrlEncode escapes the name for the query string, so a space becomes '+' and
                // "Blue Sky" is sent as "Blue+Sky".
                command = String.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.singerName));
                return true;
            }

            if (data.type == CombinType.AlbumName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_Album, data.albumName);
                command = String.Format("kugou-uwp://search/?search=album&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.albumName));
                return true;
            }

            if (data.type == CombinType.SongName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_Singer, data.songName);
                command = string.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.songName));
                return true;
            }

            if (data.type == CombinType.SongNameAndSingerName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_SongAndSing, (data.singerName), (data.songName));
                // Joins singer and song with a hyphen, singer first. A singer "A" and song "B"
                // give keyword "A-B" in a song search.
                command = string.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.singerName + "-" + data.songName));
                return true;
            }

            if (data.type == CombinType.SongNameAndAlbumName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_AlbumAndSong, (data.songName), data.albumName);
                // The keyword puts the album before the song, e.g. "X-Y" for album X and song Y,
                // while the feedback receives the song first.
                command = string.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.albumName + "-" + data.songName));
                return true;
            }

            if (data.type == CombinType.AlbumNameAndSingerName)
            {
                feedback = string.Format(SpeechStrings.KuGOMusic_AlbumAndSing, (data.singerName), data.albumName);
                // Singer and album are joined singer first, and the search is an album search
                // rather than a song search.
                command = string.Format("kugou-uwp://search/?search=album&keyword={0}&autoplay=1", HttpUtility.UrlEncode(data.singerName + "-" + data.albumName));
                return true;
            }

            // Uses the first non-blank descriptor in this fixed order: language, instrument, age,
            // emotion, people, scene, style, theme, gender, area, target. A request with both an
            // emotion and a scene therefore searches only the emotion.
            if (data.type == CombinType.Style)
            {
                string strResult = null;

                if (!string.IsNullOrWhiteSpace(data.language))
                {
                    strResult = data.language;
                }
                else if (!string.IsNullOrWhiteSpace(data.instrument))
                {
                    strResult = data.instrument;
                }
                else if (!string.IsNullOrWhiteSpace(data.age))
                {
                    strResult = data.age;
                }
                else if(!string.IsNullOrWhiteSpace(data.emotion))
                {
                    strResult = data.emotion;
                }
                else if (!string.IsNullOrWhiteSpace(data.people))
                {
                    strResult = data.people;
                }
                else if (!string.IsNullOrWhiteSpace(data.scene))
                {
                    strResult = data.scene;
                }else if (!string.IsNullOrWhiteSpace(data.style))
                {
                    strResult = data.style;
                }
                else if (!string.IsNullOrWhiteSpace(data.theme))
                {
                    strResult = data.theme;
                }
                else if (!string.IsNullOrWhiteSpace(data.gender))
                {
                    strResult = data.gender;
                }
                else if (!string.IsNullOrWhiteSpace(data.area))
                {
                    strResult = data.area;
                }
                else if (!string.IsNullOrWhiteSpace(data.target))
                {
                    strResult = data.target;
                }
                else if(!string.IsNullOrWhiteSpace(data.listName))
                {
                    // A list name is checked only after every other descriptor. It returns at once
                    // with a song search instead of the special search used for the other
                    // descriptors.
                    strResult = data.listName;
                    feedback = string.Format(SpeechStrings.KuGOMusic_Playing, strResult);
                    command = String.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(strResult));
                    return true;
                }

                if (string.IsNullOrWhiteSpace(strResult))
                {
                    // With no descriptor present, joins whichever of singer, album and song are
                    // non-blank using '-'. Singer "A" and song "C" give "A-C", and all three blank
                    // gives an empty string.
                    strResult = string.Join("-", new[] { data.singerName, data.albumName, data.songName }.Where(s => !string.IsNullOrWhiteSpace(s)));
                    if (string.IsNullOrWhiteSpace(strResult))
                    {
                        return false;
                    }
                    feedback = string.Format(SpeechStrings.KuGOMusic_Playing, strResult);
                    command = String.Format("kugou-uwp://search/?search=song&keyword={0}&autoplay=1", HttpUtility.UrlEncode(strResult));
                    return true;
                }

                feedback = string.Format(SpeechStrings.KuGOMusic_Playing, strResult);
                // A descriptor word is sent as a special search, e.g. an emotion value becomes
                // keyword=<value>&search=special.
                command = String.Format("kugou-uwp://search/?search=special&keyword={0}&autoplay=1", HttpUtility.UrlEncode(strResult));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Using string action as input to get common control uri.
        /// </summary>
        private bool BuildCommonCmd(string action, out string command, out string feedback)
        {
            // Matches actions case-sensitively, and some actions share a URI. Play and Resume both
            // send play=1. Pause, Stop and Exit all send pause=1 and differ only in the spoken
            // feedback.
            switch (action)
            {
                case "Play":
                case "Resume":
                    command = "kugou-uwp://playcontrol/?play=1";
                    feedback = SpeechStrings.KuGOMusic_PlayMusic;
                    break;

                case "Pause":
                case "Stop":
                    command = "kugou-uwp://playcontrol/?pause=1";
                    feedback = SpeechStrings.KuGOMusic_StopMusic;
                    break;

                case "Exit":
                    command = "kugou-uwp://playcontrol/?pause=1";
                    feedback = SpeechStrings.KuGOMusic_QuiteMusic;
                    break;

                case "Next":
                    command = "kugou-uwp://playcontrol/?next=1";
                    feedback = SpeechStrings.KuGOMusic_NextMusic;
                    break;

                case "Previous":
                    command = "kugou-uwp://playcontrol/?pre=1";
                    feedback = SpeechStrings.KuGOMusic_PreMusic;
                    break;

                case "AddToFavoriteList":
                    command = "kugou-uwp://playcontrol/?like=1";
                    feedback = SpeechStrings.KuGOMusic_AddToFavorite;
                    break;

                case "RemoveFromFavoriteList":
                    command = "kugou-uwp://playcontrol/?like=0";
                    feedback = SpeechStrings.KuGOMusic_RemoveToFavorite;
                    break;

                case "RepeatOn":  /// Circling: OnRepeat
                    command = "kugou-uwp://playcontrol/?playmode=1";
                    feedback = SpeechStrings.KuGOMusic_RepeatOn;
                    break;
                case "LoopOn":   /// Circling: Queue
                    command = "kugou-uwp://playcontrol/?playmode=0";
                    feedback = SpeechStrings.KuGOMusic_LoopOn;
                    break;

                case "ShuffleOn":  /// Random
                    command = "kugou-uwp://playcontrol/?playmode=2";
                    feedback = SpeechStrings.KuGOMusic_ShuffleOn;
                    break;                

                // An unmatched action gets an empty command and returns false, so the caller
                // replies NotSupported.
                default:
                    command = "";
                    feedback = SpeechStrings.KuGOMusic_NotSupport;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns every recognised parameter as a named tuple together with the chosen CombinType.
        /// BuildMusicCmd reads the name fields, the descriptors and the type from it.
        /// </summary>
        private (string listType, string singerName, string albumName, string songName, string language, string instrument, string age, string emotion, string listName, string people, string rank, string scene, string style, string theme, string gender, string area, string target, CombinType type) ParseArgumentsFromDCCSResponseData(PropertyData[] properties)
        {
            List<Tuple<string, string>> parameters = new List<Tuple<string, string>>();
            CombinType type = CombinType.Unknown;
            // Flattens the properties so that each value of each property becomes its own pair. A
            // key with two values yields two pairs, and all of them count toward parameters.Count.
            for (int i = 0; i < properties.Length; ++i)
            {
                string key = properties[i].Key;
                for (int j = 0; j < properties[i].Values.Length; ++j)
                {
                    string val = properties[i].Values[j];
                    parameters.Add(new Tuple<string, string>(key, val));
                }
            }

            string listType = null;
            string singerKey = null;
            string singerName = null;
            string albumKey = null;
            string albumName = null;
            string songKey = null;
            string songName = null;
            string language = null;
            string instrument = null;
            string age = null;
            string emotion = null;
            string listName = null;
            string people = null;
            string rank = null;
            string scene = null;
            string style = null;
            string theme = null;
            string gender = null;
            string area = null;
            string target = null;

            foreach (var p in parameters)
            {
                string key = p.Item1;
                string val = p.Item2;
                // Keys are matched exactly and case-sensitively in their camelCase form.
                // Unrecognised keys are ignored here but have already been counted in parameters.
                // For a repeated key, a later value overwrites an earlier one.
                switch (key)
                {
                    case "listType":
                        listType = val;
                        break;
                    case "singerName":
                        // Singer values are concatenated with no separator, so values "A" and "B"
                        // give "AB". All other fields keep only the last value.
                        singerKey = key;
                        // The key variables record only that a key occurred, even when its value
                        // is blank. Classification therefore depends on which keys were present: a
                        // songName key with an empty value still yields SongName, with an empty
                        // keyword.
                        singerName += val;
                        break;
                    case "albumName":
                        albumKey = key;
                        albumName = val;
                        break;
                    case "songName":
                        songKey = key;
                        songName = val;
                        break;
                    case "language":
                        language = val;
                        break;
                    case "instrument":
                        instrument = val;
                        break;
                    case "age":
                        age = val;
                        break;
                    case "emotion":
                        emotion = val;
                        break;
                    case "listName":
                        listName = val;
                        break;
                    case "people":
                        people = val;
                        break;
                    case "rank":
                        rank = val;
                        break;
                    case "scene":
                        scene = val;
                        break;
                    case "style":
                        style = val;
                        break;
                    case "theme":
                        theme = val;
                        break;
                    case "gender":
                        gender = val;
                        break;
                    case "area":
                        area = val;
                        break;
                    case "target":
                        target = val;
                        break;
                    default:
                        break;
                }
            }

            // AnySong requires zero pairs. A request carrying only unrecognised keys becomes
            // Style, finds no descriptor and no name, and BuildMusicCmd then returns false.
            if (parameters.Count == 0)
            {
                type = CombinType.AnySong;
            }
            else if (!string.IsNullOrWhiteSpace(singerKey) && string.IsNullOrWhiteSpace(songKey) && string.IsNullOrWhiteSpace(albumKey))
            {
                type = CombinType.SingerName;
            }
            else if (!string.IsNullOrWhiteSpace(albumKey) && string.IsNullOrWhiteSpace(songKey) && string.IsNullOrWhiteSpace(singerKey))
            {
                type = CombinType.AlbumName;
            }
            else if (!string.IsNullOrWhiteSpace(songKey) && string.IsNullOrWhiteSpace(singerKey) && string.IsNullOrWhiteSpace(albumKey))
            {
                type = CombinType.SongName;
            }
            else if (!string.IsNullOrWhiteSpace(songKey) && !string.IsNullOrWhiteSpace(singerKey) && string.IsNullOrWhiteSpace(albumKey))
            {
                type = CombinType.SongNameAndSingerName;
            }
            else if (!string.IsNullOrWhiteSpace(songKey) && !string.IsNullOrWhiteSpace(albumKey) && string.IsNullOrWhiteSpace(singerKey))
            {
                type = CombinType.SongNameAndAlbumName;
            }
            else if (!string.IsNullOrWhiteSpace(albumKey) && !string.IsNullOrWhiteSpace(singerKey) && string.IsNullOrWhiteSpace(songKey))
            {
                type = CombinType.AlbumNameAndSingerName;
            }
            else
            {
                // Reached when no name key appeared or when all three did. BuildMusicCmd then
                // looks for a descriptor, and only falls back to the joined names if it finds
                // none.
                type = CombinType.Style;
            }

            return (listType, singerName, albumName, songName, language, instrument, age, emotion, listName, people, rank, scene, style, theme, gender, area, target, type);
        }
    }
}
