/*
 * Lists four Lync conversation states with explicit values 0 to 3, so their numbers stay fixed
 * even if the members are reordered.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Evritra.Voice.Common;

using System.Runtime.CompilerServices;


namespace Evritra.Voice.VoiceModuleClient.Module.Meeting
{
    public enum LyncStatus
    {
        TeleConference = 0,//正在预定的会议中 （语音会议）
        AnswerCall = 1,    //接听状态
        NotAvailable = 2,  //不打扰状态
        OtherState = 3,    //其他状态
    }
}
