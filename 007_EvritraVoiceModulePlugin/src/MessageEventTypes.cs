/*
 * Declares the delegate shapes ServerMessageController raises for incoming client messages and
 * lifecycle notices, the notice kinds, and a struct pairing a message callback with a timer.
 */
using System;

namespace Evritra.Voice.ModulePlugin
{
    public delegate void MessageEventHanler(Common.ClientType clienttype, string message, ushort serialnum);

    public enum MessageNotify
    {
        ServerStart = 0,
        ServerStop,

        ClientLogin,
        ClientLogout,
    }

    public delegate void NotifyEventHanler(MessageNotify notify, Common.ClientType clienttype, Object objPara, int nPara);

    internal struct MessageCallbackItem
    {
        public Common.MessageCallback Callback;
        public System.Threading.Timer OverTimer;
    }
}
