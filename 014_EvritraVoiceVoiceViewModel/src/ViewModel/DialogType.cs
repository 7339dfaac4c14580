/*
 * Three dialog states, with None taking the default value 0.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public enum DialogType
    {
        None,
        Recognize,
        Response
    }
}
