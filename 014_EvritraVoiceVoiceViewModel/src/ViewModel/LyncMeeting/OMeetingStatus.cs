/*
 * Two meeting states with explicit values: oMeeting is 0 and oNoneMeet is 1.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
	public enum OMeetingStatus
	{
		/// <summary>
		/// 会议
		/// </summary>
		oMeeting = 0,
		oNoneMeet = 1
	}
}
