/*
 * Finds the most recently used document of a named kind, and starts a new document by launching
 * its application; both are keyed by lowercase names such as "word" or "excel". GetMostRecentFiles
 * maps the name to an extension, scans the user's Recent folder shortcuts newest first, and
 * resolves each one through the Shell.Application COM object until one points at an existing file
 * of that type. CreateDocument maps the same names to executable names and hands them to
 * ShellExecute. The two dictionaries share the same key set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Evritra.Voice.Common;
using Newtonsoft.Json;
using Shell32;
using Logger = Evritra.Voice.Common.Logger;

namespace Evritra.Voice.ActionEngine.FileSystem
{
    public class FileManager
    {
        private static readonly string ClassName = "FileManager";

        /// <summary>
        /// recent files, name: aaa.xxx.lnk
        /// </summary>
        public static (string Name, string FileName) GetMostRecentFiles(string application)
        {
            var result = (Name: (string) null, FileName: (string) null);

            if (String.IsNullOrEmpty(application))
            {
                return result;
            }

            if (FileExtensionsDict.TryGetValue(application, out var extension))
            {
                // Matching uses the shell's type name for the extension, not the extension itself,
                // compared exactly with each link target's Type.
                var fileTypeName = GetFileTypeName(extension);
                var dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Recent));
                // Sorted newest first by last write time, so the first shortcut that passes all
                // checks is the most recent. The target must exist, so shortcuts to deleted files
                // are skipped.
                foreach (var fi in dir.GetFiles("*.lnk").OrderByDescending(fi => fi.LastWriteTimeUtc).ToList())
                {
                    var linkInfo = GetLinkInfo(fi);
                    if (linkInfo != null && !linkInfo.IsFolder && linkInfo.FileTypeName.Equals(fileTypeName) &&
                        File.Exists(linkInfo.FullName))
                    {
                        result.Item1 = linkInfo.Name;
                        result.Item2 = linkInfo.FullName;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a shortcut file through the shell: the folder namespace gives the item, and its
        /// link gives the target path, type and folder flag. The times come from the .lnk file
        /// itself. A null file, an unparsable name, a null link or any exception returns null.
        /// </summary>
        public static LinkInfo GetLinkInfo(FileInfo file)
        {
            try
            {
                if (file == null)
                {
                    return null;
                }

                var directoryPath = Path.GetDirectoryName(file.FullName);
                var fileName = Path.GetFileName(file.FullName);
                var folder = GetShell32Folder(directoryPath);
                var folderItem = folder.ParseName(fileName);
                if (folderItem != null)
                {
                    var shellLink = (ShellLinkObject)folderItem.GetLink;
                    if (shellLink != null)
                    {
                        return new LinkInfo
                        {
                            Name = file.Name,
                            FullName = shellLink.Target.Path,
                            FileTypeName = shellLink.Target.Type,
                            IsFolder = shellLink.Target.IsFolder,
                            CreationTime = file.CreationTime,
                            LastWriteTime = file.LastWriteTime
                        };
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(GetLinkInfo), $"Exception={e.Message}");
            }

            return null;
        }

        private static string GetFileTypeName(string extension)
            => extension.GetFileTypeName();

        /// <summary>
        /// Creates a new Shell.Application instance by ProgID on every call, and invokes its
        /// NameSpace method late-bound to get the folder object.
        /// </summary>
        private static Shell32.Folder GetShell32Folder(string folderPath)
        {
            Type shellAppType = Type.GetTypeFromProgID("Shell.Application");
            Object shell = Activator.CreateInstance(shellAppType);
            return (Shell32.Folder) shellAppType.InvokeMember("NameSpace",
                System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] {folderPath});
        }

        #region file creation

        public static bool GetCreateDocumentCapability(string docType)
        {
            return FileCreationDict.ContainsKey(docType);
        }

        /// <summary>
        /// Rejects null or empty first, because the capability check calls ContainsKey, which
        /// throws on a null key. A known type launches its mapped program; for example, "word"
        /// gives "winword".
        /// </summary>
        public static bool CreateDocument(string docType)
        {
            if (string.IsNullOrEmpty(docType))
            {
                return false;
            }

            if (!GetCreateDocumentCapability(docType))
            {
                return false;
            }

            if (FileCreationDict.TryGetValue(docType, out var application))
            {
                return OpenAppWithShell(application);
            }

            return false;
        }

        /// <summary>
        /// tell OS launching SomeApp.exe by "SomeApp", a.k.a executable without extension.
        /// this mostly is for compatibility
        /// </summary>
        private static bool OpenAppWithShell(string keyword)
        {
            Logger.Instance.Info(ClassName, nameof(OpenAppWithShell), $"Begin, app={keyword}");

            var result = false;
            try
            {
                // ShellExecute reports success with a value above 32; any such return is counted
                // as success, and every other value gives false.
                if ((long) NativeHelper.ShellExecute(IntPtr.Zero, "open", keyword, "", "",
                        ShowCommands.SW_SHOWNORMAL) > 32)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(OpenAppWithShell), $"Exception={e.Message}");
            }

            Logger.Instance.Info(ClassName, nameof(OpenAppWithShell), $"End, app={keyword}, result={result}");

            return result;
        }

        /// <summary>
        /// The dictionary keys below come from these member names lowercased, so PowerPoint gives
        /// "powerpoint" and PPT gives "ppt". The JsonProperty names do not affect ToString.
        /// </summary>
        private enum FileType
        {
            [JsonProperty("powerpoint")] PowerPoint,
            [JsonProperty("ppt")] PPT,
            [JsonProperty("word")] Word,
            [JsonProperty("excel")] Excel,
            [JsonProperty("notepad")] Notepad
        }

        /// <summary>
        /// Maps a document kind to the extension used by GetMostRecentFiles. "power point",
        /// "powerpoint" and "ppt" all map to .pptx, and the two non-English keys map to .txt.
        /// </summary>
        private static readonly Dictionary<string, string> FileExtensionsDict = new Dictionary<string, string>
        {
            {"power point", ".pptx"},
            {"文本文件", ".txt"},
            {"文本文档", ".txt"},
            {FileType.PowerPoint.ToString().ToLowerInvariant(), ".pptx"},
            {FileType.PPT.ToString().ToLowerInvariant(), ".pptx"},
            {FileType.Word.ToString().ToLowerInvariant(), ".docx"},
            {FileType.Excel.ToString().ToLowerInvariant(), ".xlsx"},
            {FileType.Notepad.ToString().ToLowerInvariant(), ".txt"},
        };

        /// <summary>
        /// Uses the same keys as FileExtensionsDict, mapped to executable names without extension
        /// for ShellExecute, so every creatable kind also has a recent-file lookup.
        /// </summary>
        private static readonly Dictionary<string, string> FileCreationDict = new Dictionary<string, string>
        {
            {"power point", "POWERPNT"},
            {"文本文件", "notepad"},
            {"文本文档", "notepad"},
            {FileType.PowerPoint.ToString().ToLowerInvariant(), "POWERPNT"},
            {FileType.PPT.ToString().ToLowerInvariant(), "POWERPNT"},
            {FileType.Word.ToString().ToLowerInvariant(), "winword"},
            {FileType.Excel.ToString().ToLowerInvariant(), "Excel"},
            {FileType.Notepad.ToString().ToLowerInvariant(), "notepad"},
        };

        #endregion
    }
}
