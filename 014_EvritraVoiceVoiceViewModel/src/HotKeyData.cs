/*
 * Pairs a HotKeyType value with a name string, as a plain mutable holder with no behavior.
 */
using System;

namespace Evritra.Voice.VoiceViewModel
{
    public class HotKeyData
    {
        public HotKeyType Type
        {
            get;
            set;
        }

        public string Name
        {
            get; set;
        }
    }
}
