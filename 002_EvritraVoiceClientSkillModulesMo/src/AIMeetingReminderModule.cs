/*
 * Handles the Reminder intent in the same way as the meeting module. It takes the relevant
 * foreground window and the request to AIMeetingController, waits for the result, and passes back
 * its status and message, attaching a widget action on success.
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
    class AIMeetingReminderModule: ClientSkillModule
    {
        private static readonly string ClassName = "AIMeetingReminderModule";
        public override string ModuleName => "Reminder";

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

            // The lambda below replaces these defaults once the controller returns.
            var (status, message) = (ProcessResult.Failure, SpeechStrings.ErrorResponse);

            WindowWrapper windowWrapper = WindowManager.Instance.GetReleventForegroundWindow();

            // When no wrapper is returned, or the window has no title or a zero handle, this
            // returns the window-extraction message and the controller is never reached.
            if (windowWrapper?.WindowText == null || windowWrapper?.WindowHandle == null || windowWrapper?.WindowHandle == System.IntPtr.Zero)
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to get foreground window!");
                result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                result.Result = ProcessResult.Failure;
                return result;
            }

            // Blocking on the thread-pool task makes the tuple assignment finish before status and
            // message are read. Any exception is wrapped in an AggregateException and caught by
            // PerformIntent.
            Task.Run(async () => (status, message) = await AIMeetingController.PopupAIMeetingResponse(windowWrapper, dccsData)).Wait();

            result.Result = status;
            result.Response = message;

            if (status == ProcessResult.Success)
            {
                result.TTSType = SkillTTSType.Text;

                // The widget action is named MeetingArrange rather than this module's Reminder
                // name. Its payload pairs EntityValues (empty for a spoken request, card data for
                // a UIInput_QUATAVIK reply) with the request.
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
