using Evritra.Voice.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    /// <summary>
    /// Reads the TrayNotify IconStreams registry value to tell whether the battery icon is shown on
    /// the taskbar.
    /// </summary>
    class IconStreamDecoder
    {
        private const string className = "IconStreamDecoder";

        static List<NotifyItem> items;

        /// <summary>
        /// Decodes the IconStreams registry key into an NotifyItem list.
        /// This is a Dirty function, if this fails, subsequent operation is not recommended
        /// </summary>
        public static void decodeIconStreams()
        {
            // A missing key or value ends in a NullReferenceException, which
            // SetPowerManagementMode catches and reports as failure.
            byte[] bIconStreams = (byte[])Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\TrayNotify").GetValue("IconStreams");
            items = new List<NotifyItem>();
            // The layout is a 20-byte header followed by 1640-byte records. For 3300 bytes: (3300
            // - 20) / 1640 = 2 records. A trailing partial record is dropped.
            for (int count = (bIconStreams.Length - 20) / 1640, i = 0; i < count; i++)
            {
                int j = (i * 1640) + 20;
                items.Add(new NotifyItem(bIconStreams.Skip(j).Take(1640).ToArray()));
            }
        }

        /// <summary>
        /// returns 'enabled' state of the battery icon,
        /// a necessary first step in changing power mode.
        /// </summary>
        public static bool isBatteryIconEnabled()
        {
            // Every item up to the match is logged. The first battery item decides the result, and
            // if none is found the result is false.
            foreach (NotifyItem item in items)
            {
                Logger.Instance.Info(className, "isBatteryIconEnabled", item.printOut());
                if (item.IsBatteryIcon())
                {
                    return item.IsVisible();
                }
            }
            return false;
        }

    }

    /// <summary>
    /// This class represents one instance of the Notifictaion Tray
    /// meaning that it could contain an icon like for example applicationframehost.exe or explorer.exe
    /// </summary>
    class NotifyItem
    {
        private const string className = "NotifyItem";

        byte[] bPath;
        byte[] bVis;
        byte[] bToolTip;
        byte[] bUnkown;
        byte[] bId;

        string sPath;
        string sToolTip;
        string sUnknown;

        /// <summary>
        /// Decodes a single entry from the IconStreams Registry key
        /// </summary>
        public NotifyItem(byte[] raw)
        {
            // decodeIconStreams always passes exactly 1640 bytes.
            if (raw.Length != 1640)
            {
                Logger.Instance.Info(className, className, "Notify Items must be of length 1640");
                return;
            }
            // Field widths: 528 + 4 + 512 + 592 + 4 = 1640.
            bPath = raw.Take(528).ToArray();
            bVis = raw.Skip(528).Take(4).ToArray();
            bToolTip = raw.Skip(532).Take(512).ToArray();
            bUnkown = raw.Skip(1044).Take(592).ToArray();
            bId = raw.Skip(1636).Take(4).ToArray();

            sPath = Encoding.UTF8.GetString(rot13(bPath));
            sToolTip = Encoding.UTF8.GetString(rot13(bToolTip));
            sUnknown = Encoding.UTF8.GetString(rot13(bUnkown));
        }

        /// <summary>
        /// This method returns a readable string of this NotifyItem
        /// </summary>
        public string printOut()
        {
            return ByteArrayToString(bId) + ":" + ByteArrayToString(bVis) + "  " + sPath + ",\t" + sToolTip + ",\t" + sUnknown;
        }

        /// <summary>
        /// The strings in this key are rot13 encoded
        /// </summary>
        private byte[] rot13(byte[] input)
        {
            // Letters shift 13 places within their case, for example 'A' (0x41) becomes 'N'
            // (0x4E). Zeros and every non-letter byte are dropped, so "explorer.exe" compares as
            // "explorerexe".
            List<byte> enc = new List<byte>();
            for (int i = 0; i < input.Length; i++)
            {
                byte b = input[i];
                if(b != 0x00)
                {
                    if (b > 0x40 && b < 0x5B)
                    {
                        enc.Add((byte)((((b - 0x40) + 13) % 26) + 0x40));
                    }
                    else
                    {
                        if (b > 0x60 && b < 0x7B)
                        {
                            enc.Add((byte)((((b - 0x60) + 13) % 26) + 0x60));
                        }
                    }
                }
            }
            return (enc.ToArray());
        }

        private static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// This identifies if this notifyItem is the battery icon
        /// </summary>
        public bool IsBatteryIcon()
        {
            // Relies on the punctuation-free decoded text produced by rot13.
            if (this.sPath.Contains("explorerexe") && this.sUnknown.Substring(0, Math.Min(3, this.sUnknown.Length)).Contains("hk") && this.sUnknown.Contains("MicrosoftWindows"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This identifies if this notifyItem is visible
        /// </summary>
        public bool IsVisible()
        {
            // Only a first visibility byte of 0x04 counts as hidden. Any other value is treated as
            // visible.
            return !(bVis[0] == 0x04);
        }
    }
}
