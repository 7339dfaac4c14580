/*
 * Declares the four channel package kinds and the header fields for a package: a flag, the package
 * type, a serial number and the content length.
 */
using System;
using System.Net.Sockets;

namespace Evritra.Voice.Message
{
    public enum PackageType 
    {
        /// <summary>
        /// Members take values 0 to 3 in declaration order.
        /// </summary>
        Request = 0,
        Response,
        RequestEncrypt,
        ResponseEncrypt
    }

    public struct ChannelPackageHeader
    {
        public byte flag;
        public byte type;
        public UInt16 serialnum;
        public Int32 contentLength;
    }
}
