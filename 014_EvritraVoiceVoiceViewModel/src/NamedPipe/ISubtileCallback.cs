using Evritra.Voice.VoiceViewModel.ViewModel.Translator;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using System.ServiceModel;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;

namespace Evritra.Voice.VoiceViewModel.NamedPipe
{

    /// <summary>
    /// The service pushes these callbacks to the client over the duplex channel. Every operation is
    /// one-way, so the sender neither waits nor receives the callee's exceptions.
    /// </summary>
    public interface ISubtileCallback
    {
        /// <summary>
        /// change the state
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Stop();

        /// <summary>
        /// change the state
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Start();

        /// <summary>
        /// refresh the text
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetTranslateText(TranslateItem translateItem);

        /// <summary>
        /// close subtitle process
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ExitSubtitleProcess();
        /// <summary>
        /// export txt file
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ProcessingComplete(bool isSuccess,int errorCode);

        /// <summary>
        /// when click history card it should ContentHistoryCardContent window to change state
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ChangeSubtitleWindowState();


        /// <summary>
        /// active subtitle window, due to normal mode when history view show should set subtitle window is all active or not
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ActiveSubtitleWindow();

        [OperationContract(IsOneWay = true)]
        void SendTranslateViewModel(TranslateViewModel viewmodel);

        [OperationContract(IsOneWay = true)]
        void SendSubtitleViewModel(SubtitleViewModelManager viewmodel);

        [OperationContract(IsOneWay = true)]
        void SendFontSetting(SubtitleFontSettings fontSettings);

        /// <summary>
        /// value is typed object, so its runtime type must be one the serializer knows; otherwise
        /// sending fails.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateTranslateProperty(string propertyName, object value);

        /// <summary>
        /// This has the same name as the service-side operation, but the two directions belong to
        /// separate contracts.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ChangeVSIAuthStatus(bool status);

        /// <summary>
        /// errorCode arrives here as a string, unlike the int passed to ProcessingComplete.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnTranscribeError(string errorCode);

        [OperationContract(IsOneWay = true)]
        void ChangeLanguageDesc(string desc);

        [OperationContract(IsOneWay = true)]
        void ChangeSupportedLanguage(SubtitleConfigLocal language);
    }
}
