/*
 * Lists call and conference states; NotRunning shares NotAvailable's value, two.
 */
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine
{
    public enum LyncStatus
    {
        TeleConference = 0,
        AnswerCall = 1,
        NotAvailable = 2,
        NotRunning = NotAvailable,
        OtherState = 3
    }
}
