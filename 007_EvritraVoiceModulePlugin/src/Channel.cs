/*
 * Declares socket lifecycle states, channel notification events and the two callback signatures
 * for channel messages and notifications.
 */
using System.Net.Sockets;

namespace Evritra.Voice.ModulePlugin
{
    internal enum SocketState
    {
        unstart = 0,
        starting,
        started,
        halt
    }

    public enum ChannelEvent
    {
        /// <summary>
        /// Numbering starts at 100, so the later members are 101 to 104.
        /// </summary>
        TcpStarted = 100,
        TcpStopped,
        TcpHalt,
        TcpConnect,
        TcpDisconnect,
    }

    public delegate void ChannelMessageEventHanler(ClientContext ctx, string message, ushort serialnum);

    public delegate void ChannelNotifyEventHanler(ChannelEvent evt, object data);
}
