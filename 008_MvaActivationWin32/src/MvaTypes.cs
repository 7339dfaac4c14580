namespace MvaActivation.Win32
{
    /// <summary>
    /// What the app may do with voice activation, from none to the hardware keyword spotter.
    /// </summary>
    public enum SessionCapbility
    {
        Unavilable,
        SessionAvailable,
        SwkwsAvailable,
        HwkwsAvailable
    }

    /// <summary>
    /// Where the session stands: Capturing while the handler reads audio, Listening while the
    /// hardware keyword spotter listens.
    /// </summary>
    public enum SessionStatus
    {
        unavilable,
        Idle,
        Capturing,
        Listening
    }

    /// <summary>
    /// The assistant's state as the app asks for it; sent to the platform as its agent state.
    /// </summary>
    public enum ActivationState
    {
        Inactive,
        Dectecting,
        Listening,
        Processing
    }

    public enum HwkwsStatus
    {
        ok,
        unavilable
    }

    public enum ActivationEventType
    {
        SignalDetected,
        SessionInterrupted
    }

    /// <summary>
    /// args is the platform's event argument, passed on unchanged.
    /// </summary>
    public delegate void ActivationEventHandler(ActivationEventType type, object args);

    public delegate void AudioDataEventHandler(byte[] data);
}
