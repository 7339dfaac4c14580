// Stand-in for the WinRT Windows.ApplicationModel.ConversationalAgent types (the multiple voice
// assistant platform): no voice assistant session exists off Windows, so none is ever found.
using System;
using Windows.Foundation;
using Windows.Media.Audio;

namespace Windows.ApplicationModel.ConversationalAgent
{
    public enum ConversationalAgentState
    {
        Inactive,
        Detecting,
        Listening,
        Working
    }

    public enum ConversationalAgentSessionUpdateResponse
    {
        Success,
        Failed
    }

    public enum ConversationalAgentSystemStateChangeType
    {
        UserAuthentication,
        ScreenAvailability,
        IndicatorLightAvailability,
        VoiceActivationAvailability
    }

    public sealed class ConversationalAgentSystemStateChangedEventArgs
    {
        public ConversationalAgentSystemStateChangeType SystemStateChangeType { get; }
    }

    public sealed class ConversationalAgentSignalDetectedEventArgs
    {
    }

    public sealed class ConversationalAgentSessionInterruptedEventArgs
    {
    }

    public sealed class ConversationalAgentSession : IDisposable
    {
        private ConversationalAgentSession()
        {
        }

        /// <summary>
        /// None of these events is ever raised here, where Windows raises them on the assistant's
        /// session.
        /// </summary>
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSignalDetectedEventArgs> SignalDetected;
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSessionInterruptedEventArgs> SessionInterrupted;
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSystemStateChangedEventArgs> SystemStateChanged;

        /// <summary>
        /// The session of this app as the registered voice assistant: none here.
        /// </summary>
        public static ConversationalAgentSession GetCurrentSessionSync()
        {
            return null;
        }

        public bool IsVoiceActivationAvailable { get; }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestAgentStateChangeAsync(ConversationalAgentState state)
        {
            // This gives Failed for every state, where Windows moves the assistant to the
            // requested state and reports Success.
            return AsyncOperation<ConversationalAgentSessionUpdateResponse>.FromResult(ConversationalAgentSessionUpdateResponse.Failed);
        }

        public IAsyncOperation<CreateAudioDeviceInputNodeResult> CreateAudioDeviceInputNodeAsync(AudioGraph graph)
        {
            return AsyncOperation<CreateAudioDeviceInputNodeResult>.FromResult(new CreateAudioDeviceInputNodeResult(AudioDeviceNodeCreationStatus.DeviceNotAvailable, null));
        }

        public void Dispose()
        {
        }
    }
}
