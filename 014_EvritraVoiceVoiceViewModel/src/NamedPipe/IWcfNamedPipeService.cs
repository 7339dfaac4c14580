/*
 * Defines a WCF service contract and pairs it with ISubtileCallback, which the service uses to
 * call the client back. Every operation is one-way.
 */
using Evritra.Voice.VoiceViewModel.ViewModel.Translator;
using System.ServiceModel;

namespace Evritra.Voice.VoiceViewModel.NamedPipe
{
    [ServiceContract(CallbackContract = typeof(ISubtileCallback))]
    public interface IWcfNamedPipeService
    {
        /// <summary>
        /// Because the call is one-way, it returns once the message is sent, and the service's
        /// result or errors are not reported to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitChannel(int processID);

        [OperationContract(IsOneWay = true)]
        void StartTranslate();

        [OperationContract(IsOneWay = true)]
        void StopTranslate();

        [OperationContract(IsOneWay = true)]
        void ChangeSourceLanguage(string language);

        [OperationContract(IsOneWay = true)]
        void ChangeTargetLanguage(string language);

        [OperationContract(IsOneWay = true)]
        void OpenSettingsWindow();

        [OperationContract(IsOneWay = true)]
        void AutoSaveRecordingSwitch(bool autoSave);

        [OperationContract(IsOneWay = true)]
        void ChangeVSIAuthStatus(bool status);

        [OperationContract(IsOneWay = true)]
        void CheckForCloseSubtitle();
    }

}
