/*
 * Turns a byte payload into one buffer that holds a fixed-size marshalled header followed by the
 * content, and turns such buffers back into content. PackageBuffer writes the header through
 * unmanaged memory. GetHeader reads a header from the front of a buffer. The two UnpackageBuffer
 * overloads check the flag and the claimed length before copying the content out. Every offset
 * depends on HeaderSize.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Message
{
    /// <summary>
    /// Byte[]  {header}{content}
    /// </summary>
    public class ChannelPackage
    {
        /// <summary>
        /// This is the unmanaged (marshalled) size of the header, not its managed size, and it is
        /// the offset at which content starts in every package buffer.
        /// </summary>
        static public int HeaderSize = Marshal.SizeOf(typeof(ChannelPackageHeader));

        /// <summary>
        /// Marker that every header carries; decoders compare against it and reject any buffer
        /// whose header holds a different value.
        /// </summary>
        public const byte PACK_FLAG = 0x37;

        /// <summary>
        /// The largest content a package may carry; a header that claims more is dropped with the cache.
        /// </summary>
        public const int MAX_CONTENT_LENGTH = 4 * 1024 * 1024;

        /// <summary>
        /// The header's contentLength comes from length, not from content.Length, and only that
        /// many bytes are copied. For example, length 10 gives a buffer of HeaderSize + 10 bytes. A
        /// length larger than content.Length makes BlockCopy throw.
        /// </summary>
        public static byte[] PackageBuffer(byte type, UInt16 serialnum, byte[] content, int length)
        {
            byte[] buffer = new byte[HeaderSize + length];

            ChannelPackageHeader hdr = new()
            {
                flag = PACK_FLAG,
                type = type,
                serialnum = serialnum,
                contentLength = length,
            };

            // set hdr
            IntPtr ptr = Marshal.AllocHGlobal(HeaderSize);
            // fDeleteOld is false because ptr was just allocated and holds no earlier structure to
            // release.
            Marshal.StructureToPtr(hdr, ptr, false);
            Marshal.Copy(ptr, buffer, 0, HeaderSize);
            Marshal.FreeHGlobal(ptr);

            // set data
            Buffer.BlockCopy(content, 0, buffer, HeaderSize, length);
            return buffer;
        }


        /// <summary>
        /// Returns null when the flag differs or the buffer is shorter than the header claims. For
        /// example, a contentLength of 100 with only HeaderSize + 60 bytes present gives null.
        /// </summary>
        public static byte[] UnpackageBuffer(ChannelPackageHeader hdr, byte[] buffer)
        {
            if (hdr.flag != PACK_FLAG)
            {
                //this should not happened
                return null;
            }

            if (hdr.contentLength < 0 || buffer.Length - HeaderSize < hdr.contentLength)
            {
                return null;
            }

            byte[] target = new byte[hdr.contentLength];
            Buffer.BlockCopy(buffer, HeaderSize, target, 0, hdr.contentLength);

            return target;
        }

        /// <summary>
        /// Parses the header from the buffer itself. The ref outputs are written only when content
        /// is returned and stay unchanged on a null return.
        /// </summary>
        public static byte[] UnpackageBuffer(byte[] buffer, ref int lenght, ref ushort serialnum)
        {
            ChannelPackageHeader hdr = GetHeader(buffer);

            if (hdr.flag != PACK_FLAG)
            {
                //this should not happened
                return null;
            }

            if (hdr.contentLength < 0 || buffer.Length - HeaderSize < hdr.contentLength)
            {
                return null;
            }

            byte[] target = new byte[hdr.contentLength];
            Buffer.BlockCopy(buffer, HeaderSize, target, 0, hdr.contentLength);
            lenght = hdr.contentLength;
            serialnum = hdr.serialnum;

            return target;
        }

        /// <summary>
        /// Only the first HeaderSize bytes are read. A shorter buffer yields a default header whose
        /// flag is zero, and the callers' PACK_FLAG checks reject that header.
        /// </summary>
        public static ChannelPackageHeader GetHeader(byte[] hdrBuf)
        {
            ChannelPackageHeader hdr = new ChannelPackageHeader();
            if (hdrBuf.Length >= HeaderSize)
            {
                IntPtr ptr = Marshal.AllocHGlobal(HeaderSize);
                Marshal.Copy(hdrBuf, 0, ptr, HeaderSize);
                hdr = (ChannelPackageHeader)Marshal.PtrToStructure(ptr, typeof(ChannelPackageHeader));
                Marshal.FreeHGlobal(ptr);
            }
            return hdr;
        }
    }

}
