/*
 * Handles the MeetingArrange intent. It finds the relevant foreground window and passes it, with
 * the request, to AIMeetingController. It waits for that call and returns the controller's status
 * and spoken message, adding a widget action only when the call succeeds.
 */
using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class AIMeetingModule : ClientSkillModule
    {
        private static readonly string ClassName = "AIMeetingModule";
        public override string ModuleName => "MeetingArrange";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.Failure
            };

            // These locals are captured by the lambda below, which overwrites both once the
            // controller call completes.
            var (status, message) = (ProcessResult.Failure, SpeechStrings.ErrorResponse);

            WindowWrapper windowWrapper = WindowManager.Instance.GetReleventForegroundWindow();

            // Returns the window-extraction message without calling the controller when no wrapper
            // comes back, the window has no title, or its handle is zero.
            if (windowWrapper?.WindowText == null || windowWrapper?.WindowHandle == null || windowWrapper?.WindowHandle == System.IntPtr.Zero)
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to get foreground window!");
                result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                result.Result = ProcessResult.Failure;
                return result;
            }

            // Wait blocks this synchronous override until the async call finishes, so status and
            // message are set before they are read. A controller exception comes out here wrapped
            // in an AggregateException, and PerformIntent turns it into an Unsupported result.
            Task.Run(async () => (status, message) = await AIMeetingController.PopupAIMeetingResponse(windowWrapper, dccsData)).Wait();

            result.Result = status;
            result.Response = message;

            if (status == ProcessResult.Success)
            {
                result.TTSType = SkillTTSType.Text;

                // For a spoken request, EntityValues is the empty dictionary PerformIntent
                // creates, because CreateResponse adds nothing. For a UIInput_QUATAVIK reply, it
                // is the dictionary the card sent back.
                result.Action = new SkillResultActionData
                {
                    ActionName = "MeetingArrange",
                    ActionData = JsonConvert.SerializeObject(new WidgetData { EntityValues = EntityValues, DCCSResponse = dccsData, })
                };
            }

            return result;
        }
    }
}
