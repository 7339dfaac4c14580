/*
 * Lets the user pick a WAV file, reads its length through the Windows Shell, and checks that
 * length in seconds against the current account balance before translation is allowed. The
 * open-file and translate commands both go through OpenLocalFile. OpenLocalFile shows a file
 * dialog, stores FilePath and Title, then calls CanVoiceToTextTranslate, which in turn calls
 * GetWAVFileTime. Opening a usable file also fills AudioTimeSpan and AudioTimeEnd from the same
 * length. The language swap reads and writes ConfigInstance and does nothing while IsTranslating
 * is set. Every property setter raises a change notification, even when the new value equals the
 * old one.
 */
using Evritra.Voice.DataModels.Service.PostUsageInfo.Request;
using Evritra.Voice.VoiceViewModel.Model.AudioTranslation;
using Evritra.Voice.VoiveRecognitionClient;
using Shell32;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel.AudioTranslation
{
    public class AudioTranslationViewModel : VoiceViewModelBase
    {
        private bool _isFirstAdd;
        private string _filePah;
        private string _title;
        private TimeSpan _audioTimeSpan;
        private TimeSpan _audioTimeBegin;
        private TimeSpan _audioTimeEnd;
        private TimeSpan _expectTime;
        private double _progress;
        private TimeSpan _needTime;
        private bool _isTranslating;
        private int _recordTimes;
        private ObservableCollection<AudioTranslationRecordItem> _audioRecords;
        private DelegateCommand _openFileCommand;
        private DelegateCommand _translateCommand;
        private DelegateCommand _exchangeLangCommand;
        private DelegateCommand _historyCommand;

        public bool IsFirstAdd
        {
            get => _isFirstAdd;
            set
            {
                _isFirstAdd = value;
                OnPropertyChanged("IsFirstAdd");
            }
        }
        public string FilePath
        {
            get => _filePah;
            set
            {
                _filePah = value;
                OnPropertyChanged("FilePath");
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public TimeSpan AudioTimeSpan
        {
            get => _audioTimeSpan;
            set
            {
                _audioTimeSpan = value;
                OnPropertyChanged("AudioTimeSpan");
            }
        }
        public TimeSpan AudioTimeBegin
        {
            get => _audioTimeBegin;
            set
            {
                _audioTimeBegin = value;
                OnPropertyChanged("AudioTimeBegin");
            }
        }
        public TimeSpan AudioTimeEnd
        {
            get => _audioTimeEnd;
            set
            {
                _audioTimeEnd = value;
                OnPropertyChanged("AudioTimeEnd");
            }
        }

        /// <summary>
        /// Holds the current and supported languages that OnExchangeLanguageExecute swaps.
        /// Replacing the whole instance raises a change notification, but changing its members does
        /// not raise one from here.
        /// </summary>
        private Translator.TranslateConfigLocal _configInstance = new Translator.TranslateConfigLocal();
        public Translator.TranslateConfigLocal ConfigInstance
        {
            get => _configInstance;
            set { _configInstance = value; OnPropertyChanged("ConfigInstance"); }
        }

        public TimeSpan ExpectTime
        {
            get { return _expectTime; }
            set
            {
                _expectTime = value;
                OnPropertyChanged("ExpectTime");
            }
        }
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }
        public TimeSpan NeedTime
        {
            get => _needTime;
            set
            {
                _needTime = value;
                OnPropertyChanged("NeedTime");
            }
        }

        public bool IsTranslating
        {
            get => _isTranslating;
            set
            {
                _isTranslating = value;
                OnPropertyChanged("IsTranslating");
            }
        }
        public int RecordTimes
        {
            get => _recordTimes;
            set
            {
                _recordTimes = value;
                OnPropertyChanged("RecordTimes");
            }
        }
        public ObservableCollection<AudioTranslationRecordItem> AudioRecords
        {
            get => _audioRecords;
            set
            {
                _audioRecords = value;
                OnPropertyChanged("AudioRecords");
            }
        }

        public DelegateCommand OpenFileCommand
        {
            get => _openFileCommand;
            set
            {
                _openFileCommand = value;
                OnPropertyChanged("OpenFileCommand");
            }
        }
        public DelegateCommand TranslateCommand
        {
            get => _translateCommand;
            set
            {
                _translateCommand = value;
                OnPropertyChanged("TranslateCommand");
            }
        }
        public DelegateCommand ExchangeLangCommand
        {
            get => _exchangeLangCommand;
            set
            {
                _exchangeLangCommand = value;
                OnPropertyChanged("ExchangeLangCommand");
            }
        }
        public DelegateCommand HistoryCommand
        {
            get => _historyCommand;
            set
            {
                _historyCommand = value;
                OnPropertyChanged("HistoryCommand");
            }
        }
        /// <summary>
        /// Every command's can-execute check returns true, so the commands stay enabled during
        /// translation; only the language swap checks IsTranslating itself.
        /// </summary>
        public AudioTranslationViewModel()
        {
            OpenFileCommand = new DelegateCommand(OnOpenFileCommandExecute,
                (object p) => { return true; });
            TranslateCommand = new DelegateCommand(OnTranslateCommandExecute,
                (object p) => { return true; });
            ExchangeLangCommand = new DelegateCommand(OnExchangeLanguageExecute
                , (object p) => { return true; });
            HistoryCommand = new DelegateCommand(OnHistoryCommandExecute,
                (object p) => { return true; });
        }//end constructor

        /// <summary>
        /// Sets the audio span only when OpenLocalFile reports a usable file, meaning a path is
        /// present and the balance covers it; the length is read a second time here. Example: a
        /// file of 00:03:25 gives AudioTimeSpan and AudioTimeEnd of 205 s each. AudioTimeBegin is
        /// not touched and keeps its previous value.
        /// </summary>
        private void OnOpenFileCommandExecute(object obj)
        {
            if (OpenLocalFile())
            {
                IsFirstAdd = true;
                AudioTimeSpan = TimeSpan.FromSeconds(GetWAVFileTime(FilePath));
                AudioTimeEnd = _audioTimeSpan;
            }
        }

        /// <summary>
        /// Runs the same file pick and balance check, ignores the result, and does nothing else.
        /// </summary>
        private void OnTranslateCommandExecute(object obj)
        {
            OpenLocalFile();
        }

        public void OnExchangeLanguageExecute(object obj)
        {
            try
            {
                Evritra.Voice.Common.Logger.Instance.Info("AudioTranslationViewModel", "OnExchangeLanguageExecute", "Begin");
                // Returning early keeps both languages fixed while a translation runs.
                if (_isTranslating)
                {
                    return;
                }
                // The old source is saved first because the source is overwritten before the
                // target is set.
                var sourceLang = ConfigInstance.CurrentSourceLanguage;
                // The new source must be an item from SupportedSourceLanguages whose ID matches
                // the current target. If none matches, the source keeps its value and the target
                // is still set to that value, so both sides end up the same language. A null
                // target throws before anything changes, and the catch only logs it.
                foreach (var item in ConfigInstance.SupportedSourceLanguages)
                {
                    if (item.ID == ConfigInstance.CurrentTargetLanguage.ID)
                    {
                        ConfigInstance.CurrentSourceLanguage = item;
                        break;
                    }
                }
                ConfigInstance.CurrentTargetLanguage = sourceLang;
                Evritra.Voice.Common.Logger.Instance.Info("AudioTranslationViewModel", "OnExchangeLanguageExecute", "End");
            }
            catch (Exception ex)
            {
                Evritra.Voice.Common.Logger.Instance.Error("AudioTranslationViewModel", "OnExchangeLanguageExecute", "Failed for {0}", ex.Message);
            }
        }

        private void OnHistoryCommandExecute(object obj)
        {
        }



        /// <summary>
        /// If the user cancels the dialog, FilePath and Title keep their earlier values and the
        /// earlier path is checked again, so a cancel can still return true.
        /// </summary>
        bool OpenLocalFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "|*.wav*";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FilePath = openFileDialog.FileName;
                Title = openFileDialog.SafeFileName;
            }
            if (!CanVoiceToTextTranslate(_filePah))
            {
                return false;
            }  
            return true;
        }

        /// <summary>
        /// Returns false for a null or blank path; otherwise compares the file's whole seconds with
        /// the account's remaining balance. Example: a 205 s file passes with a balance of 205 or
        /// more and fails with 204. A file whose length can't be read counts as 0 seconds.
        /// </summary>
        private bool CanVoiceToTextTranslate(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            int totalTime = GetWAVFileTime(path);
            var leavetime = Evritra.Voice.VoiceViewModel.ViewModel.common.BalanceManager.Instance.CurrentAccount.AllBalanceValue;
            return leavetime >= totalTime;
        }

        /// <summary> 
        /// 获取音频文件时长（秒）
        /// </summary> 
        /// <param name="path">路径</param> 
        /// <returns>返回时长秒数，失败时返回0</returns> 
        private int GetWAVFileTime(string path)
        {
            try
            {
                // The Shell needs the folder and the bare file name separately, so the path is
                // split at its last backslash. A path without a backslash makes Substring throw
                // and ends up in the catch.
                Shell32.Shell shell = new Shell32.Shell();
                Shell32.Folder objfolder = shell.NameSpace(path.Substring(0, path.LastIndexOf("\\")));
                Shell32.FolderItem folderitem = objfolder.ParseName(path.Substring(path.LastIndexOf("\\") + 1));
                string fileTime = string.Empty;
                if (Environment.OSVersion.Version.Major >= 6)
                //Windows Vista系统及以上版本 
                {
                    //其中27为Length属性，设置索引可以获取相应的属性值 
                    fileTime = objfolder.GetDetailsOf(folderitem, 27);
                }
                else
                //Windows XP和Windows Server 2003系统 
                {
                    fileTime = objfolder.GetDetailsOf(folderitem, 21);
                }
                //按 时:分:秒 解析
                string[] times = fileTime.Split(':');
                // The detail string must have at least three colon-separated numeric parts;
                // "00:03:25" gives 0*3600 + 3*60 + 25 = 205. A blank detail, fewer parts or
                // non-digits throw into the catch.
                return int.Parse(times[0]) * 60 * 60 + int.Parse(times[1]) * 60 + int.Parse(times[2]);

            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}
