using System;
using System.Net.Sockets;

namespace Evritra.Voice.ModulePlugin
{
    internal enum PackageType 
    {
        Request = 0,
        Response,
        RequestEncrypt,
        ResponseEncrypt
    }

    internal struct ChannelPackageHeader
    {
        public byte flag;
        public byte type;
        public UInt16 serialnum;
        public Int32 contentLength;
    }
}
