/*
 * Turns a dictation request into either text typed into the foreground window or a switch of voice
 * input on or off. CreateResponse reads the request's Action and properties and records one entry
 * in EntityValues, under TextToInsert or DictationOnOff. ExecuteResponse then picks a handler by
 * which of those keys is present, so it depends on CreateResponse having run on the same request
 * first. Text insertion blocks until the target window is brought forward and the keystrokes are
 * sent. The on/off branch only returns an ActivateVoiceInput action for the caller to carry out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.DataModels.Names;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class DictationModule : ClientSkillModule
    {
        /// <summary>
        /// Gates only the first lookup in CreateResponse, the SymbolicForm one; when false, the
        /// fallback chain starts at the dictated phrase.
        /// </summary>
        private readonly bool replaceSymbolsByDefault = true;

        /// <summary>
        /// Their ToString() text is the EntityValues key, so the literal "TextToInsert" in
        /// DoInsertText reads the same entry.
        /// </summary>
        private enum NonWidgetEntities
        {
            TextToInsert, DictationOnOff
        }

        private static readonly string ClassName = "DictationModule";

        public const string ContinuousDictation = "ContinuousDictation";
        public enum DictationSkillProperties
        {
            OriginalForm, DefaultForm, NormalizedForm, SymbolicForm
        }

        public override string ModuleName { get { return "Dictation"; } }

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Action names compare case-insensitively. An action matching none of the three
            // branches adds nothing, and ExecuteResponse then answers Unsupported with
            // ClientError.
            if (dccsData.Action.Equals("InsertText", StringComparison.OrdinalIgnoreCase))
            {
                // Each lookup below runs only while the text so far is null, empty or whitespace,
                // and takes the first value of the first property whose key matches regardless of
                // case. For example, a SymbolicForm of "  " falls through to the dictated phrase.
                string textToInsert = null;

                // get symbolic value if parameter is set and provided
                if (replaceSymbolsByDefault)
                    textToInsert = dccsData?.Properties?.FirstOrDefault(p => p.Key.Equals(DictationSkillProperties.SymbolicForm.ToString(), StringComparison.InvariantCultureIgnoreCase))?.Values?[0];

                // get NLSP's ML replacement
                if (string.IsNullOrWhiteSpace(textToInsert))
                    textToInsert = dccsData?.Properties?.FirstOrDefault(p => p.Key.Equals(PropertyNames.DictatedPhrase, StringComparison.InvariantCultureIgnoreCase))?.Values?[0];

                // get symbol-replaced default text
                if (string.IsNullOrWhiteSpace(textToInsert))
                    textToInsert = dccsData?.Properties?.FirstOrDefault(p => p.Key.Equals(DictationSkillProperties.NormalizedForm.ToString(), StringComparison.InvariantCultureIgnoreCase))?.Values?[0];

                // get CLSP's ML replacement
                if (string.IsNullOrWhiteSpace(textToInsert))
                    textToInsert = dccsData?.Properties?.FirstOrDefault(p => p.Key.Equals(DictationSkillProperties.DefaultForm.ToString(), StringComparison.InvariantCultureIgnoreCase))?.Values?[0];

                // get raw dictated transcription
                if (string.IsNullOrWhiteSpace(textToInsert))
                    textToInsert = dccsData?.Properties?.FirstOrDefault(p => p.Key.Equals(DictationSkillProperties.OriginalForm.ToString(), StringComparison.InvariantCultureIgnoreCase))?.Values?[0];

                // Stored even when every lookup came back empty, so ExecuteResponse still routes
                // to DoInsertText, which then answers Dictation_NoInsertText instead of
                // Unsupported.
                EntityValues.Add(NonWidgetEntities.TextToInsert.ToString(), textToInsert);
                return;
            }
            else if (dccsData.Action.Equals("EnableDictation", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.DictationOnOff.ToString(), true);
                return;
            }
            else if (dccsData.Action.Equals("DisableDictation", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.DictationOnOff.ToString(), false);
                return;
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // TextToInsert is checked first; each CreateResponse call writes at most one of the
            // two keys before returning.
            if (EntityValues.ContainsKey(NonWidgetEntities.TextToInsert.ToString()))
                return DoInsertText();
            else if (EntityValues.ContainsKey(NonWidgetEntities.DictationOnOff.ToString()))
                return SetDictation();
            else
                return new SkillModuleResult() { Response = SpeechStrings.Unsupported, Result = ProcessResult.ClientError };
        }

        private SkillModuleResult DoInsertText()
        {
            SkillModuleResult result = new SkillModuleResult();

            // The async work runs on the thread pool, and Wait() blocks the caller until it
            // finishes, so the captured result object is fully filled in before it is returned.
            Task.Run(async () =>
            {
                string textToInsert = EntityValues["TextToInsert"] as string;
                if (string.IsNullOrWhiteSpace(textToInsert))
                {
                    Logger.Instance.Warn(ClassName, "DoInsertText", "Nothing to insert!");
                    result.Response = SpeechStrings.Dictation_NoInsertText;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    return;
                }

                // A missing window ends the work early with WindowExtractionError, and nothing is
                // typed.
                WindowWrapper w = WindowManager.Instance.GetReleventForegroundWindow();
                if (w == null)
                {
                    Logger.Instance.Warn(ClassName, "DoInsertText", "Unable to get foreground window!");
                    result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    return;
                }

                Logger.Instance.Info(ClassName, "DoInsertText", $"Dictation Action: Trying to set focus to {w.WindowShortName} ({w.ProcessName})");

                // Keystrokes are sent only when forcing the window to the foreground succeeds; on
                // failure the response is Dictation_NoInsertFocus and no input is sent.
                if (await WindowManager.ForceWindowForeground(w.WindowHandle, null, false))
                {
                    Logger.Instance.Info(ClassName, "DoInsertText", $"Now sending input...");
                    await Task.Delay(200);  // make sure we have focus
                    SendKeyInput.SendString(textToInsert);
                    await Task.Delay(50);   // wait for input to be sent before returning window focus
                    // The inserted text is read back through the Dictation_InsertText format
                    // string.
                    result.Response = string.Format(SpeechStrings.Dictation_InsertText, textToInsert);
                    result.Result = ProcessResult.Success;
                }
                else
                {
                    Logger.Instance.Warn(ClassName, "DoInsertText", $"Unable to get focus to {w.WindowShortName}!");
                    result.Response = SpeechStrings.Dictation_NoInsertFocus;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                }
            }).Wait();

            return result;
        }

        private SkillModuleResult SetDictation()
        {
            // Starts as an error so that a stored value that is not a bool ends with this
            // response.
            SkillModuleResult result = new SkillModuleResult()
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.NotExecutedAssistableState
            };

            // CreateResponse stores a plain true or false here, so the pattern match succeeds on
            // the normal path.
            if (EntityValues[NonWidgetEntities.DictationOnOff.ToString()] is bool setOn)
            {
                result.Response = setOn ? SpeechStrings.Dictation_On : SpeechStrings.Dictation_Off;
                result.Result = ProcessResult.Success;
                // ActionData carries bool.ToString(), that is "True" or "False"; this method does
                // not switch voice input itself, it only hands this action back.
                result.Action = new SkillResultActionData()
                {
                    ActionName = "ActivateVoiceInput",
                    ActionData = setOn.ToString()
                };
            }
            else
                Logger.Instance.Warn(ClassName, "SetDictation", "Set Dictation requires a value");

            return result;
        }
    }
}
