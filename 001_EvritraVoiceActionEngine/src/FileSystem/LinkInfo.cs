/*
 * Plain data holder for a file-system entry: its name, full path, type description, folder flag,
 * and creation and last-write times.
 */
using System;

namespace Evritra.Voice.ActionEngine.FileSystem
{
    public class LinkInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string FileTypeName { get; set; }
        public bool IsFolder { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }

        public LinkInfo()
        {
        }
    }
}
