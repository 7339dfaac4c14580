/*
 * Bundles the target and source ViewType, placement, dialog type, message texts, flags and an
 * untyped Data object for a view change request.
 */
using Evritra.Voice.Localization.PresenterDisplay;

namespace Evritra.Voice.VoiceViewModel.Model
{
    public class ChangeViewEventArgs
    {
        public ViewType ToView { get; set; }

        public ViewType FromView { get; set; }
        public ViewType SettingSubView { get; set; }

        public EM_Placement Placement { get; set; }
        public Dialog_Type MessageDialogType { get; set; }
        public object Sender { get; set; }

        public bool ShowToastForPrompt { get; set; }
        public string Title { get; set; }
        public string MainMessage { get; set; }
        public string SubMessage { get; set; }
        public bool ShowCheckOption { get; set; }
        public object Data { get; set; }
        public  bool ShowSaveFileCheck { get; set; }
        public string YesBtn_Text { get; set; }
        /// <summary>
        /// Only this member has a default. It is the localized StringResources.Cancel string, so a
        /// caller that sets no text still gets a label. YesBtn_Text has no default and stays null
        /// unless set.
        /// </summary>
        public string NoBtn_Text { get; set; }= StringResources.Cancel;
    }
}
