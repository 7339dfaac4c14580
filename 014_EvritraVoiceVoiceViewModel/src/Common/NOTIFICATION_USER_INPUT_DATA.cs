/*
 * Key and value strings of one user-input entry, each marshaled to native code as a pointer to a
 * null-terminated UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.VoiceViewModel.Common
{
    [Serializable]
    public struct NOTIFICATION_USER_INPUT_DATA
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
        
    }
}
