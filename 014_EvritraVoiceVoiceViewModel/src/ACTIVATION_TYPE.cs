namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// What wakes the assistant up when ViewModelManager.Wakeup is called.
    /// </summary>
    public enum ACTIVATION_TYPE
    {
        VOICE = 0
    }
}
