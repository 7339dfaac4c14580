namespace Evritra.Voice.Common
{
    /// <summary>
    /// How a message sent over the channel ended. A reply arrived: OK (also named Response and
    /// Completed), with the reply as msg; no reply in time or the callback list was emptied:
    /// Cancel, with a null msg.
    /// </summary>
    public enum MsgFinishReason
    {
        OK = 0,
        Response = OK,
        Completed = OK,
        Cancel = 1,
    }

    /// <summary>
    /// Called once for a message sent with a callback: with its reply or with Cancel.
    /// </summary>
    public delegate void MessageCallback(MsgFinishReason reason, string msg);
}
