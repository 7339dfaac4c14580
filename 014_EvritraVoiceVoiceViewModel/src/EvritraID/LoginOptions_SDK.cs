/*
 * Sequential layout keeps these fields in declared order, so they must match any native structure
 * this mirrors field for field. Each IntPtr is pointer-sized, so later offsets differ between 32-
 * and 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;
namespace Evritra.Voice.VoiceViewModel.EvritraID
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LoginOptions_SDK
    {
        public int Portal;
        public IntPtr CustomPhotoFullPath;
        public IntPtr LoginTxt;
        public IntPtr RealmImg;
        public IntPtr MainColor;
        public IntPtr Hideqq;
        public IntPtr Hidesina;
        public IntPtr UserType;
        public IntPtr UAgreementTxt;
        public IntPtr UAgreementUrl;
        public int countdown;
        public int countdown_default_action;
        public int lang;
        public IntPtr preserve1;
        public IntPtr preserve2;
        public IntPtr preserve3;
        public int version;
    }
}
