/*
 * Finds the most recently used file of a given kind by reading the shortcuts in the user's Recent
 * folder through the Windows Shell COM object, and builds numbered file paths that do not collide.
 * FindRecentFile maps the FileType to an extension. GetFileTypeName turns that extension into the
 * shell's type name by creating and deleting a scratch file. GetMostRecentFiles then walks the
 * shortcuts newest first until it finds an existing target of that type. Both lookups reach the
 * shell through GetShell32Folder, and failures are logged and become null or empty results instead
 * of exceptions.
 */
using Evritra.Voice.Common.AppControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evritra.Voice.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// Used as the class tag in every log line written here.
        /// </summary>
        static string ClassName = typeof(FileHelper).Name;

        /// <summary>
        /// Returns the newest existing recent file of the given kind, or null when none is found,
        /// when the type name cannot be worked out, or when anything throws. A null from
        /// GetMostRecentFiles and a returned item whose Name is still empty both count as not
        /// found.
        /// </summary>
        public static LocalAppItem FindRecentFile(FileType type)
        {
            Logger.Instance.Info(ClassName, "FindRecentFile", "Begin, type is {0}",type.ToString());

            try
            {
                LocalAppItem app = new LocalAppItem(AppType.Desktop);

                string fileType = "";
                // A FileType not listed here leaves fileType empty. GetMostRecentFiles then
                // returns null, so this method logs an error and returns null; an empty result
                // from GetFileTypeName ends the same way.
                switch (type)
                {
                    case FileType.PowerPoint:
                        // The type name is worked out again on every call, so each lookup creates
                        // and deletes one scratch file.
                        fileType = FileHelper.GetFileTypeName(".pptx"); ;
                        break;
                    case FileType.Word:
                        fileType = FileHelper.GetFileTypeName(".docx");
                        break;
                    case FileType.Excel:
                        fileType = FileHelper.GetFileTypeName(".xlsx");
                        break;
                    case FileType.Txt:
                        fileType = FileHelper.GetFileTypeName(".txt");
                        break;
                }
                app = FileHelper.GetMostRecentFiles(fileType);

                if (app != null && !string.IsNullOrEmpty(app.Name))
                {
                    Logger.Instance.Info(ClassName, "FindRecentFile", "End");
                    return app;

                }
                else
                {
                    Logger.Instance.Error(ClassName, "FindRecentFile", "Not find recent {0} file", type.ToString());

                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "FindRecentFile", "Failed for {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 根据文件拓展名获取文件的文件类型
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetFileTypeName(this string extension)
        {
            // The shell type name is the text in Explorer's Type column. It depends on the
            // registered handler and the display language, so it is read from a real file and not
            // written into the code. A new file with a unique name starting with "temp" plus the
            // extension in the user's Documents folder is created, and then deleted. Returns
            // an empty string if a step throws.
            Logger.Instance.Info(ClassName, "GetFileTypeName", "Begin");
            string type = "";
            try
            {
                // The "N" format gives 32 hex digits with no hyphens, so the name does not clash
                // with an existing file. CreateNew throws instead of opening a file that already
                // exists.
                string tempName = "temp" + Guid.NewGuid().ToString("N") + extension;
                string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), tempName);
                // The stream is closed at once, leaving an empty file that the shell can describe
                // and that File.Delete can remove.
                new FileStream(tempPath, FileMode.CreateNew).Close();
                // ParseName finds the scratch file by name inside the Documents folder. Its Type
                // is the display type name that GetMostRecentFiles compares link targets against.
                type = FileHelper.GetShell32Folder(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).ParseName(tempName).Type;
                File.Delete(tempPath);

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetFileTypeName", "get file type failed for {0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, "GetFileTypeName", "End");

            return type;
        }

        /// <summary>
        /// Returns null only for an empty fileType. Otherwise it returns an item that is filled in
        /// only when a match is found, so callers must test its Name. The first shortcut whose
        /// target is a file, has a type name equal to fileType ignoring case, and exists on disk is
        /// the match.
        /// </summary>
        private static LocalAppItem GetMostRecentFiles(string fileType)
        {
            Logger.Instance.Info(ClassName, "GetMostRecentFiles", "Begin");
            LocalAppItem app = new LocalAppItem(AppType.Desktop);

            try
            {
                if (string.IsNullOrEmpty(fileType))
                {
                    return null;
                }

                string recentPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);

                Logger.Instance.Info(ClassName, "GetMostRecentFiles", "Recent Path is {0}", recentPath);

                DirectoryInfo info = new DirectoryInfo(recentPath);
                // Only .lnk files are read, and the newest-first sort means the break below keeps
                // the most recent match.
                List<FileInfo> fs = info.GetFiles("*.lnk").OrderByDescending(fi => fi.LastWriteTimeUtc).ToList();
                if (fs.Count() >= 1)
                {
                    foreach (FileInfo fi in fs)
                    {
                        Logger.Instance.Info(ClassName, "GetMostRecentFiles", "files is {0}", fi.FullName);

                        string path = Path.GetDirectoryName(fi.FullName);
                        string filename = Path.GetFileName(fi.FullName);
                        // Each shortcut has its own try, so a link that cannot be resolved is
                        // logged and skipped and the scan goes on to the next one.
                        try
                        {
                            Shell32.FolderItem folderItem = FileHelper.GetShell32Folder(path).ParseName(filename);
                            if (folderItem != null)
                            {
                                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                                Logger.Instance.Info(ClassName, "GetMostRecentFiles", "link.Target.Type is {0}, filetype is {1}", link.Target.Type, fileType);

                                if (!link.Target.IsFolder)
                                {
                                    // ToLower on both sides makes the type test case-insensitive.
                                    // The existence check skips shortcuts whose target has been
                                    // moved or deleted.
                                    if (link.Target.Type.ToLower() == fileType.ToLower() && File.Exists(link.Target.Path))
                                    {

                                        // FullName comes from the link target, while Name,
                                        // LastWriteTime and CreationTime come from the shortcut
                                        // file itself.
                                        app.FullName = link.Target.Path;
                                        app.LastWriteTime = fi.LastWriteTime;
                                        app.Name = fi.Name;
                                        app.CreationTime = fi.CreationTime;


                                        // Everything up to the closing brace of a braced prefix is
                                        // replaced. Example: "{X}\Tool\a.txt" has "}" at index 2,
                                        // Substring(3) gives "\Tool\a.txt", and FullName becomes
                                        // "C:\program files (x86)\Tool\a.txt". The File.Exists
                                        // test above ran on the path before this rewrite.
                                        if (app.FullName.StartsWith("{"))
                                        {
                                            int index = app.FullName.IndexOf("}");
                                            if (index > 0)
                                            {
                                                app.FullName = "C:\\program files (x86)" + app.FullName.Substring(index + 1);
                                            }

                                        }

                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception shellEx)
                        {
                            Logger.Instance.Error(ClassName, "GetMostRecentFiles", "Shell32 failed for {0}", shellEx.Message);
                        }
                    }
                }
                Logger.Instance.Info(ClassName, "GetMostRecentFiles", "End ");
                return app;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetMostRecentFiles", "Failed for {0}", ex.Message);
                return app;
            }
        }


        /// <summary>
        /// Works like the single-name overload but accepts a target whose type equals either of two
        /// names, ignoring case. It has no empty-name check and no per-shortcut try. A null name
        /// that gets compared, or any shell failure, goes to the outer catch, ends the scan and
        /// returns the item as filled so far.
        /// </summary>
        private static LocalAppItem GetMostRecentFiles(string fileType_en, string fileType_cn)
        {
            Logger.Instance.Info(ClassName, "GetMostRecentDocs", "Begin");
            LocalAppItem app = new LocalAppItem(AppType.Desktop);

            try
            {
                string recentPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);

                Logger.Instance.Info(ClassName, "GetMostRecentDocs", "Recent Path is {0}", recentPath);

                DirectoryInfo info = new DirectoryInfo(recentPath);
                List<FileInfo> fs = info.GetFiles("*.lnk").OrderByDescending(fi => fi.LastWriteTimeUtc).ToList();
                if (fs.Count >= 1)
                {
                    foreach (FileInfo fi in fs)
                    {
                        Logger.Instance.Info(ClassName, "GetMostRecentDocs", "files is {0}", fi.FullName);
                        string path = Path.GetDirectoryName(fi.FullName);
                        string filename = Path.GetFileName(fi.FullName);
                        Shell32.FolderItem folderItem = FileHelper.GetShell32Folder(path).ParseName(filename);
                        if (folderItem != null)
                        {
                            // ref: https://stackoverflow.com/questions/25800928/register-filetype-with-shlload-gets-no-c-code-to-type-shellfolderitem
                            Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                            Logger.Instance.Info(ClassName, "GetMostRecentDocs", "link.Target.Type is {0}", link.Target.Type);

                            if (!link.Target.IsFolder)
                            {
                                if (link.Target.Type.ToLower() == fileType_en.ToLower() || link.Target.Type.ToLower() == fileType_cn.ToLower())
                                {
                                    if (File.Exists(link.Target.Path))
                                    {
                                        app.FullName = link.Target.Path;
                                        app.LastWriteTime = fi.LastWriteTime;
                                        app.Name = fi.Name;
                                        app.CreationTime = fi.CreationTime;

                                        if (app.FullName.StartsWith("{"))
                                        {
                                            int index = app.FullName.IndexOf("}");
                                            if (index > 0)
                                            {
                                                app.FullName = "C:\\program files (x86)" + app.FullName.Substring(index + 1);
                                            }
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                Logger.Instance.Info(ClassName, "GetMostRecentDocs", "End and target file is {0}", app.FullName);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetMostRecentDocs", "Failed for {0}", ex.Message);
            }
            return app;
        }

        // ref: https://stackoverflow.com/questions/25800928/register-filetype-with-shlload-gets-no-c-code-to-type-shellfolderitem
        private static Shell32.Folder GetShell32Folder(string folderPath)
        {
            // Creates the Windows Shell Application object from its ProgID with late binding. It
            // then invokes its NameSpace method to get a Folder for the path, making a new shell
            // object on each call.
            var shellAppType = Type.GetTypeFromProgID("Shell.Application");
            object shell = Activator.CreateInstance(shellAppType);
            return (Shell32.Folder)shellAppType.InvokeMember("NameSpace",
            System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { folderPath });
        }


        /// <summary>
        /// Returns directory\fileName.extension, or else the first free "fileName (n).extension"
        /// with n counting up from 2. Example: with Notes.txt and Notes (2).txt present, ("dir",
        /// "Notes", "txt") yields dir\Notes (3).txt. The extension should come without a leading
        /// dot, because the format already puts one between the parts.
        /// </summary>
        public static string GetNewFilePath(string directory, string fileName, string extension)
        {
            string temp = string.Format("{0}.{1}", fileName, extension);
            string name = Path.Combine(directory, temp);
            int i = 2;
            while (File.Exists(name))
            {
                temp = string.Format("{0} ({1}).{2}", fileName, i, extension);
                name = Path.Combine(directory, temp);
                i++;
            }
            return name;
        }
    }
}
