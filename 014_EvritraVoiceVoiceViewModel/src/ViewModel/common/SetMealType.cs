/*
 * Three payment plans with explicit values 0, 1 and 2.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public enum SetMealType
    {
        Monthly_Payment = 0, //包月
        Hour_Payment = 1, //买时
        Free = 2,  //免费
    }
}
