namespace VoiceAssistantSubtitle.NamedPipeClient
{
    /// <summary>
    /// The subtitle window's state as the pipe client sees it.
    /// </summary>
    public enum ClientState
    {
        None,
        Started,
        Closed
    }
}
