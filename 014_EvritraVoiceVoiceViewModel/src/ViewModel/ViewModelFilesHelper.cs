/*
 * Builds time-stamped save paths under the configured folders and writes translation records to
 * text files. The singleton reads folder settings from the setting view model held by
 * ViewModelManager. The two path helpers create a dated folder and return a base name without
 * extension. SaveFile writes a whole collection into two files, and WriteTranslateItemToFile
 * appends one record at a time to a .txt file named after a given base. The methods catch and log
 * exceptions from their file work.
 */
using Evritra.Voice.VoiceViewModel.Model.Translator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    using Common = Evritra.Voice.Common;
    public class ViewModelFilesHelper
    {
        static object _sLock = new object();
        private static ViewModelFilesHelper _instance = null;

        /// <summary>
        /// Created lazily on first access. The second null check inside the lock stops two threads
        /// that both saw null from creating two instances.
        /// </summary>
        public static ViewModelFilesHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViewModelFilesHelper();
                        }
                    }
                }

                return _instance;
            }
        }

        private ViewModelFilesHelper()
        {
            Common.Logger.Instance.Info("ViewModelFilesHelper", "ViewModelFilesHelper", "Begin");

            Common.Logger.Instance.Info("ViewModelFilesHelper", "ViewModelFilesHelper", "End");
        }

        /// <summary>
        /// Returns
        /// "&lt;TranslateSavePath&gt;\&lt;yyyy-MM-dd&gt;\&lt;subFolder&gt;\&lt;HHmmssfff&gt;" with
        /// no extension, creating the folder first; a time of 09:05:07.042 gives the last part
        /// "090507042". If an exception occurs, the path built so far is returned, which may lack
        /// the time part or be empty.
        /// </summary>
        public string GetTranscribeSaveFileName(string subFolder)
        {
            var fileName = string.Empty;
            try
            {
                fileName = ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath;
                fileName = fileName + "\\" + DateTime.Now.ToString("yyyy-MM-dd")+"\\"+subFolder;
                if (!Directory.Exists(fileName))
                {
                    Directory.CreateDirectory(fileName);
                }

                fileName = fileName + "\\" + DateTime.Now.ToString("HHmmssfff");
            }
            catch (Exception ex)
            {
                Common.Logger.Instance.Error("ViewModelFilesHelper", "GetTranslateSaveFileName", "Failed for {0}", new object[] { ex.Message });
            }

            Common.Logger.Instance.Info("ViewModelFilesHelper", "GetTranslateSaveFileName", "Saved filename is {0}", new object[] { fileName });

            return fileName;
        }

        /// <summary>
        /// GetSubtitleSaveFileName
        /// </summary>
        /// <returns></returns>
        public string GetSubtitleSaveFileName(string subfolder)
        {
            var fileName = string.Empty;
            try
            {
                // Unlike the transcribe variant, a missing settings object or an empty subtitle
                // path returns "" and creates no folder.
                fileName = ViewModelManager.Instance.SettingViewModelInstance?.SubtitleSavePath;
                if (string.IsNullOrEmpty(fileName))
                {
                    return "";
                }

                fileName = fileName + "\\" + DateTime.Now.ToString("yyyy-MM-dd")+"\\"+subfolder;
                if (!Directory.Exists(fileName))
                {
                    Directory.CreateDirectory(fileName);
                }

                fileName = fileName + "\\" + DateTime.Now.ToString("HHmmssfff");
            }
            catch (Exception ex)
            {
                Common.Logger.Instance.Error("ViewModelFilesHelper", "GetTranslateSaveFileName", "Failed for {0}", new object[] { ex.Message });
            }

            Common.Logger.Instance.Info("ViewModelFilesHelper", "GetTranslateSaveFileName", "Saved filename is {0}", new object[] { fileName });

            return fileName;
        }

        /// <summary>
        /// Wraps the two-argument SaveFile and adds a user message. Success with a path gives the
        /// save prompt formatted with the base path; success with nothing to save leaves msg empty;
        /// failure gives the failure prompt.
        /// </summary>
        public bool SaveFile(System.Collections.ObjectModel.ObservableCollection<TranslateItem> items, out string saveFilePath, out string msg)
        {
            saveFilePath = string.Empty;
            msg = string.Empty;
            bool bSave = SaveFile(items, out saveFilePath);
            if (bSave)
            {
                if (!string.IsNullOrEmpty(saveFilePath))
                {
                    msg = string.Format(Localization.PresenterDisplay.StringResources.SavePrompt, saveFilePath);
                }
            }
            else
            {
                // For en-US the failure prompt is used as is; for other languages
                // TranslateSavePath is formatted into it.
                if ("en-US".Equals(ViewModelManager.Instance.SettingViewModelInstance.ProductLanguage))
                {
                    msg = Localization.PresenterDisplay.StringResources.SaveFailedPrompt;
                }
                else
                {
                    msg = string.Format(Localization.PresenterDisplay.StringResources.SaveFailedPrompt, ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath);
                }
            }
            return bSave;
        }

        /// <summary>
        /// A null or empty collection counts as success, with an empty saveFilePath and nothing
        /// written. Otherwise saveFilePath becomes the base
        /// "&lt;TranslateSavePath&gt;\&lt;yyyy-MM-dd&gt;\&lt;HHmmssfff&gt;" and two files are
        /// written beside it. On failure the path is cleared and false is returned.
        /// </summary>
        public bool SaveFile(System.Collections.ObjectModel.ObservableCollection<TranslateItem> items, out string saveFilePath)
        {
            bool bSave = false;
            saveFilePath = string.Empty;
            try
            {
                if (items == null || items.Count < 1)
                {
                    return true;
                }

                saveFilePath = ViewModelManager.Instance.SettingViewModelInstance.TranslateSavePath;
                saveFilePath = saveFilePath + "\\" + DateTime.Now.ToString("yyyy-MM-dd");
                if (!Directory.Exists(saveFilePath))
                {
                    Directory.CreateDirectory(saveFilePath);
                }

                saveFilePath = saveFilePath + "\\" + DateTime.Now.ToString("HHmmssfff");

                // _Contrast.txt holds all source lines followed by all target lines; _Mixed.txt
                // holds each source line followed by its target.
                string contrastSaveFile = saveFilePath + "_Contrast.txt";
                string mixedSaveFile = saveFilePath + "_Mixed.txt";
                // Both writers open with append set to false, so an existing file of the same name
                // is overwritten. Encoding.Unicode is UTF-16 little-endian.
                StreamWriter sw = new StreamWriter(contrastSaveFile, false, Encoding.Unicode);
                StreamWriter tsw = new StreamWriter(mixedSaveFile, false, Encoding.Unicode);
                try
                {
                    List<string> ss = this.convertFileText(items);
                    // convertFileText always returns three strings, so this branch runs for every
                    // non-empty collection.
                    if (ss.Count > 2)
                    {
                        sw.Write(ss[0]);
                        sw.Write(ss[1]);
                        tsw.Write(ss[2]);
                    }

                    bSave = true;
                }
                catch (Exception ex)
                {
                    saveFilePath = string.Empty;
                    bSave = false;
                    Common.Logger.Instance.Error("ViewModelFilesHelper.cs", "SaveFile", "Failed for {0}", new object[] { ex.Message });
                }
                finally
                {
                    // Closing in finally releases both files even after a write error.
                    sw.Flush();
                    sw.Close();
                    tsw.Flush();
                    tsw.Close();
                }
            }
            catch (Exception ex)
            {
                saveFilePath = string.Empty;
                bSave = false;
                Common.Logger.Instance.Error("ViewModelFilesHelper", "SaveFile", "Failed for {0}", new object[] { ex.Message });
            }

            return bSave;
        }

        /// <summary>
        /// Builds the three file texts in one pass. Example: items (A, a) and (B, b) give
        /// "A\r\nB\r\n", "a\r\nb\r\n" and "A\r\na\r\nB\r\nb\r\n".
        /// </summary>
        private List<string> convertFileText(System.Collections.ObjectModel.ObservableCollection<TranslateItem> items)
        {
            var ret = new List<string>();
            string chineseString = string.Empty;
            string englishString = string.Empty;
            string tChineseString = string.Empty;
            foreach (var item in items)
            {
                chineseString += item.SourceText + "\r\n";
                englishString += item.TargetText + "\r\n";

                tChineseString += item.SourceText + "\r\n";
                tChineseString += item.TargetText + "\r\n";
            }

            ret.Add(chineseString);
            ret.Add(englishString);
            ret.Add(tChineseString);

            return ret;
        }

        /// <summary>
        /// 添加单条记录
        /// </summary>
        /// <param name="saveTranslateFilePath"></param>
        /// <param name="item"></param>
        internal void WriteTranslateItemToFile(string saveTranslateFilePath, TranslateItem item)
        {
            Common.Logger.Instance.Info("ViewModelFilesHelper", "WriteTranslateItemToFile", "Begin and filename is {0}", new object[] { saveTranslateFilePath });
            try
            {
                if (string.IsNullOrEmpty(saveTranslateFilePath) || item == null)
                {
                    return;
                }

                // The file is created empty when missing so the read below always finds a file to
                // open.
                if (!File.Exists(saveTranslateFilePath + ".txt"))
                {
                    FileStream fs = File.Create(saveTranslateFilePath + ".txt");
                    fs.Close();
                }
                // The whole file is read on every call to check its last line. If that line equals
                // the new TargetText, the record is skipped, so the same translation arriving
                // twice in a row is written once.
                string[] linesValue = File.ReadAllLines(saveTranslateFilePath + ".txt");
                if (linesValue != null && linesValue.Length != 0)
                {
                    string latestLine = linesValue[linesValue.Length - 1];
                    if (!string.IsNullOrEmpty(latestLine) && latestLine.Equals(item.TargetText))
                    {
                        return;
                    }
                }
                StreamWriter sw = File.AppendText(saveTranslateFilePath + ".txt");
                // Each record is three lines: "<CurrentTime> **** <CurrentOffset>", the source
                // text and the target text. This keeps the target as the last line for the check
                // above.
                sw.WriteLine(string.Format("{0} **** {1}", item.CurrentTime, item.CurrentOffset));
                sw.WriteLine(item.SourceText);
                sw.WriteLine(item.TargetText);
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                Common.Logger.Instance.Info("ViewModelFilesHelper", "WriteTranslateItemToFile", "Failed for {0}", new object[] { ex.Message });
            }

            Common.Logger.Instance.Info("ViewModelFilesHelper", "WriteTranslateItemToFile", "End");
        }
    }
}
