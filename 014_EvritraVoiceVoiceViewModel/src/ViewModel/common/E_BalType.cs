/*
 * Three balance kinds, valued 0, 1 and 2 in declared order.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public enum E_BalType
    {
        DEVICE_BAL,
        USER_BAL,
        DAILY_BAL
    }
}
