/*
 * Holds one local application entry: its names, launch arguments, file timestamps, and a kind
 * fixed at construction.
 */
using System;

namespace Evritra.Voice.Common.AppControl
{
    public class LocalAppItem
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Arguments { get; set; }

        /// <summary>
        /// Only the constructor sets this, so an entry's kind cannot change afterwards.
        /// </summary>
        public AppType Type { get; }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }

        public LocalAppItem(AppType appType)
        {
            Type = appType;
        }
    }
}
