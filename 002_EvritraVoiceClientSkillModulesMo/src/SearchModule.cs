/*
 * Launches a search URL supplied in the language-service response and speaks back what was
 * searched for. CreateResponse is empty, so ExecuteResponse does all the work. It reads the entry
 * text and the URL from the response properties and refuses a missing or non-https URL. It then
 * starts a maximized process on the encoded URL and picks a spoken reply that depends on whether
 * an entry was given.
 */
using Evritra.Voice.Common.AppControl;
using System;
using System.Diagnostics;
using System.Linq;
using Evritra.Voice.DataModels;
using Evritra.Voice.Common;
using Names = Evritra.Voice.DataModels.Names;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class SearchModule : ClientSkillModule
    {
        private protected const string ClassName = nameof(SearchModule);

        #region --- Client Skill Module implementation ---
        public override string ModuleName => "Search";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
           
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var result = new SkillModuleResult();
            try
            {
                // Property keys are matched ignoring case, and only the first value of each is
                // used. A missing link anywhere in the null-conditional chain yields null. An
                // empty value list throws instead, and that is reported through the catch block.
                string entry = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(Names.PropertyNames.Entry, StringComparison.OrdinalIgnoreCase))?.Values?[0];

                string url = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(Names.PropertyNames.SearchUrl, StringComparison.OrdinalIgnoreCase))?.Values?[0];

                if (string.IsNullOrEmpty(url))
                {
                    Logger.Instance.Error(ClassName, nameof(ExecuteResponse), $"unsupport command, because url=null");
                    result.Response = Localization.Skills.SpeechStrings.ErrorResponse;
                    result.Result = DataModels.ProcessResult.Degraded;
                    return result;
                }
                // The prefix test is case-insensitive because of ToLower, so an uppercase scheme
                // passes. A plain http URL is rejected with a Degraded error before any process
                // starts.
                if(!url.ToLower().StartsWith("https"))
                {
                    Logger.Instance.Error(ClassName, nameof(ExecuteResponse), $"unsupport command, because url isn't https protocal.");
                    result.Response = Localization.Skills.SpeechStrings.ErrorResponse;
                    result.Result = DataModels.ProcessResult.Degraded;
                    return result;
                }
                //Launch search URL
                Process.Start(new ProcessStartInfo(StringHelper.UrlEncodeUTF8(url)) { WindowStyle = ProcessWindowStyle.Maximized });

                // The log records the URL as received, not the encoded form that was passed to
                // Process.Start.
                Logger.Instance.Info(ClassName, nameof(ExecuteResponse), "url={0}", url);

                // A missing entry still counts as success; only the wording changes. When the
                // entry is present it is inserted into the Search_Launch format.
                if (string.IsNullOrEmpty(entry))
                {
                    result.Response = Localization.Skills.SpeechStrings.Search_LaunchNoEntry;
                }
                else
                {
                    result.Response = string.Format(Localization.Skills.SpeechStrings.Search_Launch, entry);
                }
                result.Result = ProcessResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception, including one from Process.Start, becomes a Degraded result with
                // the generic error response and does not propagate.
                Logger.Instance.Error(ClassName, nameof(ExecuteResponse), "Exception for {0}", ex.Message);               
                result.Response = Localization.Skills.SpeechStrings.ErrorResponse;
                result.Result = ProcessResult.Degraded;
            }
            return result;
        }

        #endregion
    }
}
