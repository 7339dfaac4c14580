/*
 * Unknown is explicitly 0, so Mail is 1 and Meeting is 2.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
	public enum MailDataType
	{
		Unknown = 0,
		Mail,
		Meeting
	}
}
