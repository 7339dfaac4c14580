namespace Evritra.Voice.Common
{
    /// <summary>
    /// The Msg of a ServiceMessage or ClientMessage on the channel.
    /// </summary>
    public enum ServiceMessages
    {
        Cognition,
        Translation,
        Subtitle,
        VoiceInput,
    }

    /// <summary>
    /// The Command of a Cognition message: a DCCS intent to perform.
    /// </summary>
    public enum CognitionCommand
    {
        Cognition_Intent,
    }

    /// <summary>
    /// The status of a module operation sent back to the service.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        ERR_GENERAL = 1,
    }
}
