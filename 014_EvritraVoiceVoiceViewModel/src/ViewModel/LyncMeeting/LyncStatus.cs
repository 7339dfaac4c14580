namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
	/// <summary>
	/// TeleConference is zero and therefore the default of an unset field.
	/// </summary>
	public enum LyncStatus
	{
		/// <summary>
		/// 通话中
		/// </summary>
		TeleConference,
		/// <summary>
		/// 呼叫中
		/// </summary>
		AnswerCall,
		/// <summary>
		/// 不可用
		/// </summary>
		NotAvailable,
		OtherState
	}
}
