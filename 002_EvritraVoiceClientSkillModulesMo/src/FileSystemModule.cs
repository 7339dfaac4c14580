/*
 * Handles two spoken file actions: creating a new document in a named application, and launching
 * the app catalogued as "file explorer". ExecuteResponse matches the action name without regard to
 * case. CreateDocument reads the Application property and asks FileManager whether that
 * application can create a document before asking it to do so. ViewThisPC resolves the app through
 * AppCataloger and starts it with AppLaunchManager. Every branch fills one SkillModuleResult with
 * a spoken reply and an Ok or Fail status, and CreateResponse does no work.
 */
using System;
using System.Linq;

using Evritra.Voice.ActionEngine.Applications;
using Evritra.Voice.ActionEngine.FileSystem;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    internal class FileSystemModule : ClientSkillModule
    {
        private readonly string ClassName = "FileSystemModule";

        public override string ModuleName => "FileSystem";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();
            if (dccsData.Action.Equals("CreateDocument", StringComparison.OrdinalIgnoreCase))
            {
                // Takes the first property keyed Application (in any case) whose first value is
                // not blank, and lowercases that value, so "Word" becomes "word". If Properties is
                // null, the chain yields null and the request falls to the ErrorResponse branch.
                string appParam = dccsData
                               ?.Properties?
                               .Where(e => e.Key.Equals(PropertyNames.Application, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(e.Values?[0]))?
                               .FirstOrDefault()?.Values[0]?.ToLowerInvariant();

                if (!string.IsNullOrWhiteSpace(appParam))
                {
                    // The capability check comes first so that an application without document
                    // support gets its own NoSupportDocType reply. A real creation failure gets
                    // CreateDoc_Failed instead.
                    if (FileManager.GetCreateDocumentCapability(appParam))
                    {
                        if (FileManager.CreateDocument(appParam))
                        {
                            result.Response = SpeechStrings.FileSystem_CreateDoc_Success;
                            result.Result = ProcessResult.Ok;
                        }
                        else
                        {
                            result.Response = SpeechStrings.FileSystem_CreateDoc_Failed;
                            result.Result = ProcessResult.Fail;
                        }
                    }
                    else
                    {
                        result.Response = SpeechStrings.FileSystem_CreateDoc_NoSupportDocType;
                        result.Result = ProcessResult.Fail;
                    }
                }
                else
                {
                    result.Response = SpeechStrings.ErrorResponse;
                    result.Result = ProcessResult.Fail;
                }
            }
            else if (dccsData.Action.Equals("ViewThisPC", StringComparison.OrdinalIgnoreCase))
            {
                // Looks up the fixed name "file explorer" by name or alias. The catalogued appName
                // that comes back is the name spoken in the reply.
                if (FindInExecList("file explorer", out string appName, out AppLaunchParams appInfo))
                {
                    AppLaunchManager appMan = new AppLaunchManager(appName, appInfo);
                    // Only a return code of 0 counts as a successful launch. Any other value gives
                    // the NoLaunch reply.
                    if (appMan.DoAppLaunch() == 0)
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_Launch, appName);
                        result.Result = ProcessResult.Ok;
                    }
                    else
                    {
                        result.Response = string.Format(SpeechStrings.AppLaunch_NoLaunch, appName);
                        result.Result = ProcessResult.Fail;
                    }
                }
                else
                {
                    result.Response = SpeechStrings.ErrorResponse;
                    result.Result = ProcessResult.Fail;
                }
            }
            else
            {
                // Any action other than the two above is logged and answered with a new Fail
                // result.
                Logger.Instance.Warn(ClassName, "ExecuteResponse", "Response not implemented.");
                result = new SkillModuleResult
                {
                    Response = SpeechStrings.ErrorResponse,
                    Result = ProcessResult.Fail,
                };
            }

            return result;

        }

        /// <summary>
        /// Clears both outputs first, so a caller sees null on every false path. A null or empty
        /// name returns false without querying the catalogue; otherwise the catalogue's answer is
        /// passed through.
        /// </summary>
        private bool FindInExecList(string name, out string appName, out AppLaunchParams appInfo)
        {
            appName = null;
            appInfo = null;

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (AppCataloger.Instance.GetAppInfoFromNameOrAlias(name, out appName, out appInfo))
            {
                return true;
            }

            return false;
        }
    }
}
