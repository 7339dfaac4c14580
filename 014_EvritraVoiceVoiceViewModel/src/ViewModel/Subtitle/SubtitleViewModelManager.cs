/*
 * Runs a live subtitle translation session for a WPF view and reports its progress to a client
 * through the named-pipe callback proxy. Commands start or stop the speech service, change
 * languages, launch a separate subtitle executable and clear the collected data. Speech service
 * events are queued onto the UI dispatcher and handled under a lock. Start and stop events update
 * EngineStateForUser and notify the client. Translate events are merged into CurrentTranslateItem
 * and TranslateItems and appended to the file at SavePath. EngineStateForUser is the shared state
 * that decides which results are accepted and whether a stop request reaches the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.NamedPipe;
using Evritra.Voice.VoiceSpeechService;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Subtitle
{
    using Common = Evritra.Voice.Common;
    /// <summary>
    /// Every property setter below raises OnPropertyChanged through VoiceViewModelBase so bound
    /// views refresh.
    /// </summary>
    public class SubtitleViewModelManager : VoiceViewModelBase
    {
        /// <summary>
        /// Passed as the source tag on every Logger call in this class.
        /// </summary>
        private static String ClassName = "SubtitleViewModelManager";
        /// <summary>
        /// Set to the number of committed sentences each time a session starts.
        /// </summary>
        private int _startIndex;
        private DateTimeOffset _startTranslateTime;
        /// <summary>
        /// Held for the whole switch in the dispatched subtitle handler, so one event is handled
        /// fully before the next one starts.
        /// </summary>
        private object _lock = new object();

        public DelegateCommand ShowCommand { get; private set; }
        public DelegateCommand StartCommand { get; private set; }
        public DelegateCommand StopCommand { get; private set; }

        public DelegateCommand PauseCommand { get; private set; }

        public DelegateCommand ChangeSourceCommand { get; private set; }
        public DelegateCommand ChangeTargetCommand { get; private set; }
        public DelegateCommand ClearTranslateDataCommand { get; private set; }
        public DelegateCommand ChageLanguageDescCommand { get; private set; }

        public SubtitleViewModelManager()
        {
            // Every command can always execute; state checks are made inside the handlers instead.
            this.ShowCommand = new DelegateCommand(OnShowCommandExecute, (p) => { return true; });
            this.StartCommand = new DelegateCommand(OnStartCommandExecute, (p) => { return true; });
            this.StopCommand = new DelegateCommand(OnStopCommandExecute, (p) => { return true; });
            this.PauseCommand = new DelegateCommand(OnPauseCommandExecute, (p) => { return true; });

            this.ChangeSourceCommand = new DelegateCommand(OnChangeSourceCommandExecute, (p) => { return true; });
            this.ChangeTargetCommand = new DelegateCommand(OnChangeTargetCommandExecute, (p) => { return true; });
            this.ClearTranslateDataCommand = new DelegateCommand(OnClearTranslateDataExecute, (p) => { return true; });
            this.ChageLanguageDescCommand = new DelegateCommand(OnChageLanguageDescCommandExecute, (p) => { return true; });

            // These subscriptions are made in the constructor, so speech service events can arrive
            // as soon as an instance exists.
            SpeechServiceManager.Instance.SpeechSubtitleEvent += Speech_SpeechSubtitleEvent;
            SpeechServiceManager.Instance.LanguageCapabilityChanged += OnLanguageCapabilityChanged;
            // Removing the handler before adding it keeps this instance from being subscribed
            // twice to the same status event.
            ViewModelManager.Instance.VSIStatusChangedEvent -= Speech_VSIStatusChanged;
            ViewModelManager.Instance.VSIStatusChangedEvent += Speech_VSIStatusChanged;

            // Field initializers run before the constructor body, so _configInstance already holds
            // the SubtitleConfigLocal created at its declaration.
            this.ConfigInstance.Initial();
        }

        public SubtitleConfigLocal ConfigInstance
        {
            get { return _configInstance; }
            set
            {
                _configInstance = value;
                OnPropertyChanged("ConfigInstance");
            }
        }
        private List<TranslationTemp> _translateTempItems = new List<TranslationTemp>();
        private SubtitleConfigLocal _configInstance = new SubtitleConfigLocal();
        /// <summary>
        /// Moves to Begining when a start is requested, to Started on a successful STARTED event,
        /// to Stopping when a stop is requested, and back to Ready on STOPED or CANCELED or when a
        /// start returns false.
        /// </summary>
        private SpeechEngineStateEnum _engineStateForUser = SpeechEngineStateEnum.Ready;
        /// <summary>
        /// Base path with no extension; the file checks below append .txt and .wav to it.
        /// </summary>
        private string _savePath;
        private bool _isProcessing;

        class TranslationTemp
        {
            public string Guid { get; set; }
            public string SentenceId { get; set; }
        }

        //result path of file.
        public string SavePath
        {
            get { return _savePath; }
            set
            {
                _savePath = value;
                OnPropertyChanged("SavePath");
            }
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                _isProcessing = value;
                OnPropertyChanged("IsProcessing");
            }
        }

        public SpeechEngineStateEnum EngineStateForUser
        {
            get { return _engineStateForUser; }
            set
            {
                _engineStateForUser = value;
                OnPropertyChanged("EngineStateForUser");
            }
        }

        private bool _isVsiAuthorized = false;
        public bool IsVsiAuthorized
        {
            get { return _isVsiAuthorized; }
            set { _isVsiAuthorized = value; OnPropertyChanged(nameof(IsVsiAuthorized)); }
        }
		
        /// <summary>
        /// Committed sentences in arrival order; a sentence that is still incomplete can later be
        /// replaced in place by a newer result with the same SentenceId.
        /// </summary>
        private ObservableCollection<TranslateItem> _translateItems = new ObservableCollection<TranslateItem>();
        public ObservableCollection<TranslateItem> TranslateItems
        {
            get { return _translateItems; }
            set
            {
                _translateItems = value;
                OnPropertyChanged("TranslateItems");
            }
        }

        /// <summary>
        /// Starts with sixteen entries, all zero.
        /// </summary>
        private ObservableCollection<double> _intensityPercent = new ObservableCollection<double>() { 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D, 0.00D };
        public ObservableCollection<double> IntensityPercent
        {
            get
            { return _intensityPercent; }
            set
            {
                _intensityPercent = value;
                OnPropertyChanged("IntensityHeight");
            }
        }

        /// <summary>
        /// The sentence in progress; an empty SentenceId means no sentence is pending.
        /// </summary>
        private TranslateItem _currentTranslateItem = new TranslateItem();

        public TranslateItem CurrentTranslateItem
        {
            get { return _currentTranslateItem; }
            set
            {
                _currentTranslateItem = value;
                OnPropertyChanged("CurrentTranslateItem");
            }
        }

        #region Command Event
        /// <summary>
        /// Looks for VoiceAssistantSubtitle.exe in the application base directory and starts it
        /// without waiting for it; a missing file or a failed start is logged, not thrown.
        /// </summary>
        private void OnShowCommandExecute(object obj)
        {
            try
            {
                Logger.Instance.Info(ClassName, "OnShowCommandExecute", "Begin");
                string subtitlepath = AppDomain.CurrentDomain.BaseDirectory;
                string subtitleAppName = "VoiceAssistantSubtitle.exe";
                string exePath = subtitlepath + "\\" + subtitleAppName;
                Logger.Instance.Info(ClassName, "OnShowCommandExecute", "file path is {0}", exePath); ;
                if (File.Exists(exePath))
                {
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = exePath;
                    process.StartInfo = startInfo;
                    // Process.Start returns false when no new process was started, and only a true
                    // result is logged.
                    if (process.Start())
                    {
                        Logger.Instance.Info(ClassName, "OnShowCommandExecute", " start process complete ");
                    }
                }
                else
                {
                    Logger.Instance.Error(ClassName, "OnShowCommandExecute", "failed for file {0} is not exist", exePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnShowCommandExecute", "failed for {0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, "OnShowCommandExecute", "End");
        }

        #region StartCommand
        private void OnStartCommandExecute(object obj)
        {
            this.StartSubtitleService();
        }
        #endregion

        #region StopCommand
        private void OnStopCommandExecute(object obj)
        {
            this.StopSubtitleService();
        }
        #endregion 

        #region PauseCommand
        private void OnPauseCommandExecute(object obj)
        {
        }
        #endregion

        #region ChangeSourceCommand
        private void OnChangeSourceCommandExecute(object languageID)
        {
            Logger.Instance.Info(ClassName, "OnChangeSourceCommandExecute", string.Format("Begin and from Languageid IS {0}", languageID));

            // First throws if no supported source language has this ID, and nothing in this
            // handler catches it; IDs are compared as strings.
            ConfigInstance.CurrentSourceLanguage = ConfigInstance.SupportedSourceLanguages.First<LanguagesConfigItem>(item => item.ID == languageID.ToString());
            // A running or starting session is stopped on a language change; nothing here starts
            // it again.
            this.LanguageSelectionExecute();

            Logger.Instance.Info(ClassName, "OnChangeSourceCommandExecute", "End");
        }
        #endregion

        #region ChangeTargetCommand
        private void OnChangeTargetCommandExecute(object languageID)
        {
            Logger.Instance.Info(ClassName, "OnChangeTargetCommandExecute", string.Format("Begin and toLanguageid IS {0}", languageID));

            // As with the source language, First throws when no supported target language matches
            // the ID.
            ConfigInstance.CurrentTargetLanguage = ConfigInstance.SupportedTargetLanguages.First<LanguagesConfigItem>(item => item.ID == languageID.ToString());
            this.LanguageSelectionExecute();

            Logger.Instance.Info(ClassName, "OnChangeTargetCommandExecute", "End");
        }
        #endregion

        #region ClearTranslateDataCommand
        private void OnClearTranslateDataExecute(object obj)
        {
            // Clearing SavePath makes the next start create a new file name; CurrentTranslateItem
            // is left as it is.
            this.TranslateItems.Clear();
            this.SavePath = string.Empty;
        }
        #endregion

        #region ChageLanguageDescCommand
        private void OnChageLanguageDescCommandExecute(object obj)
        {
            // Forwards the parameter as a string, or null when no parameter was given.
            WcfNamedPipeCallbackProxy.Instance.ChageLanguageDesc(obj?.ToString());
        }
        #endregion
        #endregion

        #region Event
        //event
        public bool ToSaveAudioFile { get; set; }

        /// <summary>
        /// Both flags are read when deciding which result files to keep and whether to show the
        /// save toast, and ClearSubtitleDatas resets both to false.
        /// </summary>
        public bool ToSaveTextFile { get; set; }

        //message dialog yes button
        public bool PromptForSaveTextOrAudioFile(object paramter, bool isClose = false)
        {
            // Returns true when closing may go ahead. The file cleanup runs only after ShowDialog
            // returns true, whether the user confirmed or there was no data and ShowDialog had
            // already reset the session.
            if (ShowDialog(paramter, isClose))
            {
                CheckForDeleteTextFileAndAudioFile();
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region private function
        /// <summary>
        /// Receives STARTED, STOPED, CANCELED and TRANSLATE events from the speech service and
        /// handles them on the UI thread.
        /// </summary>
        private void Speech_SpeechSubtitleEvent(object sender, ServiceSubtitleEventArgs e)
        {
            try
            {
                // BeginInvoke only queues the work, so the catch below covers queuing and not
                // exceptions thrown later inside the lambda.
                Application.Current.Dispatcher.BeginInvoke(new Action(()=> {
                    lock (_lock)
                    {
                        switch (e.Type)
                        {
                            case SpeechServiceEventType.STARTED:
                                #region Started
                                Logger.Instance.Info(ClassName, "Speech_SpeechSubtitleEvent", "Begin and e.type is {0}", e.Type);
                                // An empty ErrorCode means the start succeeded.
                                if (string.IsNullOrEmpty(e.ErrorCode))
                                {
                                    EngineStateForUser = SpeechEngineStateEnum.Started;
                                    WcfNamedPipeCallbackProxy.Instance.ProcessingComplete(true);
                                    WcfNamedPipeCallbackProxy.Instance.SendStartEventToClient();
                                }
                                else
                                {
                                    // On a failed start the client gets the error code, a
                                    // processing-complete signal and a stop event, and
                                    // EngineStateForUser keeps its current value.
                                    WcfNamedPipeCallbackProxy.Instance.OnTranscribeError(e.ErrorCode);
                                    WcfNamedPipeCallbackProxy.Instance.ProcessingComplete(true);
                                    WcfNamedPipeCallbackProxy.Instance.SendStopEventToClient();
                                }
                                #endregion
                                break;
                            case SpeechServiceEventType.CANCELED:
                            case SpeechServiceEventType.STOPED:
                                #region Stoped
                                Logger.Instance.Info(ClassName, "Speech_SpeechSubtitleEvent", "Begin and e.type is {0}", e.Type);
                                // CANCELED and STOPED are handled the same way and both return the
                                // state to Ready.
                                EngineStateForUser = SpeechEngineStateEnum.Ready;

                                if (this.CurrentTranslateItem != null && !string.IsNullOrEmpty(this.CurrentTranslateItem.SentenceId))
                                {
                                    // List entries were written when they were added, so only the
                                    // sentence still in the current slot is committed and written
                                    // here.
                                    this.TranslateItems.Add(this.CurrentTranslateItem);
                                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(this._savePath, this.CurrentTranslateItem);
                                    this.CurrentTranslateItem = new TranslateItem();
                                }

                                // Either an error code or an error message counts as a failure,
                                // but OnTranscribeError receives only the code.
                                if (!string.IsNullOrEmpty(e.ErrorCode) || !string.IsNullOrEmpty(e.ErrorMsg))
                                {
                                    WcfNamedPipeCallbackProxy.Instance.ProcessingComplete(true);
                                    WcfNamedPipeCallbackProxy.Instance.SendStopEventToClient();
                                    WcfNamedPipeCallbackProxy.Instance.OnTranscribeError(e.ErrorCode);
                                }
                                else
                                {
                                    WcfNamedPipeCallbackProxy.Instance.SendStopEventToClient();
                                }

                                #endregion
                                break;
                            case SpeechServiceEventType.TRANSLATE:
                                // Runs under the same lock as the start and stop cases, so a
                                // translate result cannot interleave with the stop handler's
                                // commit of the pending sentence.
                                ProcessTranslateData(e);
                                break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Speech_SpeechTranslationEvent", "Failed for {0}", ex.Message);
            }
        }
        
        private void Speech_VSIStatusChanged(bool IsAuthorized)
        {
            // Stores the authorization flag for binding and passes it on to the client.
            IsVsiAuthorized = IsAuthorized;
            WcfNamedPipeCallbackProxy.Instance.ChangeVSIAuthStatus(IsAuthorized);
        }

        private void OnLanguageCapabilityChanged(object sender, Common.LanguagesConfigData e)
        {
            // Rebuilds the supported language lists first, so the configuration sent to the client
            // already holds the new lists.
            ConfigInstance.SetSupportedLanguageList();
            WcfNamedPipeCallbackProxy.Instance.ChageSupportedLanguage(_configInstance);
        }

        /// <summary>
        /// Merges one translate result into the pending sentence and the committed list. For
        /// example, while s1 is pending and incomplete, a result for s2 commits s1 as it stands,
        /// writes it to the file and makes s2 pending. A later result for s1 then replaces its list
        /// entry and is written only if it is complete. Once s1 is complete in the list, further s1
        /// results are ignored.
        /// </summary>
        private void ProcessTranslateData(ServiceSubtitleEventArgs e)
        {
            Logger.Instance.Info(ClassName, "ProcessTranslateData", "data is {0}", e.Data);
            // Partial results that arrive while the engine is in any state other than Started are
            // dropped, including results that arrive while it is Begining or Stopping. Because of
            // this, the STOPED handler's write of the in-progress sentence runs after any late results
            // have already been ignored.
            if (EngineStateForUser != SpeechEngineStateEnum.Started)
            {
                return;
            }

            // A result needs both source and target text; otherwise it is not sent to the client
            // and not stored.
            if (string.IsNullOrEmpty(e.SourceText) || string.IsNullOrEmpty(e.TargetText))
            {
                Logger.Instance.Error(ClassName, "ProcessTranslateData", "return because the return translate value is null");

                return;
            }

            string guid = Guid.NewGuid().ToString();

            TranslateItem item = new TranslateItem()
            {
                SentenceId = e.SentenceId,
                SourceText = e.SourceText,
                TargetText = e.TargetText,
                CurrentOffset = e.CurrentOffset,
                CurrentTime = e.CurrentTime,
                IsCompleted = e.IsEnd
            };
            // Sent to the client before merging, so the client also receives results that are then
            // ignored because their sentence is already complete.
            WcfNamedPipeCallbackProxy.Instance.SendTranslateDataToClient(item);
            // Same sentence as the pending one: the newer result replaces it and is committed when
            // the engine marks it as the end.
            if (e.SentenceId.Equals(this.CurrentTranslateItem.SentenceId))
            {
                this.CurrentTranslateItem = item;
                if (e.IsEnd)
                {
                    Logger.Instance.Info(ClassName, "ProcessTranslateData", e.SentenceId + " is finished.");
                    this.TranslateItems.Add(this.CurrentTranslateItem);
                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(this.SavePath, this.CurrentTranslateItem);
                    this.CurrentTranslateItem = new TranslateItem();
                }
            }
            else
            {
                // No sentence is pending, so this result becomes the pending one, or is committed
                // at once if it is already complete.
                if (this.CurrentTranslateItem == null || string.IsNullOrEmpty(this.CurrentTranslateItem.SentenceId))
                {
                    this.CurrentTranslateItem = item;
                    if (this.CurrentTranslateItem.IsCompleted)
                    {
                        this.TranslateItems.Add(this.CurrentTranslateItem);
                        ViewModelFilesHelper.Instance.WriteTranslateItemToFile(this.SavePath, this.CurrentTranslateItem);
                        this.CurrentTranslateItem = new TranslateItem();
                    }
                    return;
                }

                // Looks for the sentence among the committed entries, because a sentence can be
                // committed before it is complete when a newer sentence pushes it out.
                TranslateItem existItem = this.TranslateItems.Where<TranslateItem>(r => r.SentenceId == e.SentenceId).FirstOrDefault();
                if (existItem == null)
                {
                    // A new sentence ID commits the pending sentence even if it is incomplete, and
                    // the new result becomes the pending sentence.
                    this.TranslateItems.Add(this.CurrentTranslateItem);
                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(this.SavePath, this.CurrentTranslateItem);
                    this.CurrentTranslateItem = item;
                    return;
                }

                Logger.Instance.Info(ClassName, "ProcessTranslateData", string.Format("new sentence is found in list, result is {0}, and it's property isComplete={1}", existItem.SentenceId, existItem.IsCompleted));
                if (existItem.IsCompleted)
                {
                    return;
                }

                int index = this.TranslateItems.IndexOf(existItem);
                // Replaces the list entry in place, which an ObservableCollection reports as a
                // replace to bound views.
                this.TranslateItems[index] = item;
                if (item.IsCompleted)
                {
                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(this.SavePath, item);
                }
            }
        }

        private void SetSubtitleSaveFileName()
        {
            Logger.Instance.Info(ClassName, "SetSubtitleSaveFileName", "Begin");
            // Asks the files helper for a base name, passing "Subtitle" as its argument; the .txt
            // and .wav files are later looked up under this base path.
            this.SavePath = ViewModelFilesHelper.Instance.GetSubtitleSaveFileName("Subtitle");
            Logger.Instance.Info(ClassName, "SetSubtitleSaveFileName", "End and savetranslate path is {0}", this._savePath);
        }

        #endregion
        /// <summary>
        /// The method is async void, so callers continue as soon as the first await is reached. The
        /// state moves to Started only when the STARTED event arrives. An exception is logged and
        /// leaves the state at Begining.
        /// </summary>
        private async void StartSubtitleService()
        {
            Logger.Instance.Info(ClassName, nameof(StartSubtitleService), "Start");

            try
            {
                EngineStateForUser = SpeechEngineStateEnum.Begining;

                this._startIndex = this.TranslateItems.Count();

                // An existing SavePath is reused, so sessions started after a stop write to the
                // same file until the data is cleared.
                if (string.IsNullOrEmpty(this.SavePath))
                {
                    this.SetSubtitleSaveFileName();
                }

                Logger.Instance.Info(ClassName
                    , nameof(StartSubtitleService)
                    , "subtitle parameter is {0}, source Lang is {1}, target Lang is {2}, translate save file path is {3}"
                    , Common.VoiceSourceType.PC2PC
                    , this.ConfigInstance?.CurrentSourceLanguage?.ID
                    , this.ConfigInstance?.CurrentTargetLanguage?.ID
                    , this.SavePath);

                // The null-conditional operators mean a missing configuration or language is
                // passed to the service as a null language ID.
                bool result = await SpeechServiceManager.Instance.StartSubtitle(Common.VoiceSourceType.PC2PC,
                    new LanguageInfo() { FromLanguage = this.ConfigInstance?.CurrentSourceLanguage?.ID, ToLanguage = this.ConfigInstance?.CurrentTargetLanguage?.ID },
                    SavePath);

                // A false result means the service did not start, so the state goes back to Ready
                // and the user can try again.
                if (!result)
                {
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(StartSubtitleService), "Exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// A stop that is already in progress, or a session that is not running, only sends
        /// ProcessingComplete so the client is not left waiting. Otherwise the state becomes
        /// Stopping before the await, and the STOPED or CANCELED event later sets it to Ready.
        /// </summary>
        private async void StopSubtitleService()
        {
            Logger.Instance.Info(ClassName, nameof(StopSubtitleService), "Start");

            try
            {
                if (this.EngineStateForUser == SpeechEngineStateEnum.Stopping || this.EngineStateForUser == SpeechEngineStateEnum.Ready)
                {
                    WcfNamedPipeCallbackProxy.Instance.ProcessingComplete(true);
                    return;
                }
                this.EngineStateForUser = SpeechEngineStateEnum.Stopping;
                await SpeechServiceManager.Instance.StopSubtitle();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(StopSubtitleService), "Exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Only a session that is starting or running is stopped. Stopping is set before
        /// StopSubtitleService reaches its first await, so the closing log entry normally shows
        /// Stopping.
        /// </summary>
        private void LanguageSelectionExecute()
        {
            try
            {
                Logger.Instance.Info(ClassName, "LanguageSelectionExecute", "Start and EngineStateForUser: {0}", this.EngineStateForUser);
                if (this.EngineStateForUser == SpeechEngineStateEnum.Begining || this.EngineStateForUser == SpeechEngineStateEnum.Started)
                {
                    StopSubtitleService();
                }

                Logger.Instance.Info(ClassName, "LanguageSelectionExecute", "End and EngineStateForUser: {0}", this.EngineStateForUser);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LanguageSelectionExecute", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// Deletes each result file the user did not choose to keep, and deletes both when no
        /// sentence was committed. For example, with text kept, audio not kept and three committed
        /// sentences, the .txt file stays and the .wav file is deleted. The method then shows the
        /// save toast if needed and resets the session data.
        /// </summary>
        private void CheckForDeleteTextFileAndAudioFile()
        {
            try
            {
                Logger.Instance.Info(ClassName, "SaveTextFileAndAudioFile", "Begin and this.SaveTranslateFilePath is " + SavePath);
                if (File.Exists(SavePath + ".txt"))
                {
                    if (!ToSaveTextFile || this.TranslateItems.Count == 0)
                    {
                        File.Delete(SavePath + ".txt");
                    }
                }

                if (File.Exists(SavePath + ".wav"))
                {
                    if (!ToSaveAudioFile || this.TranslateItems.Count == 0)
                    {
                        File.Delete(SavePath + ".wav");
                    }
                }

                TryToSendToastRequest();
                ClearSubtitleDatas();
                Logger.Instance.Info(ClassName, "SaveTranslateTextAndAudioFile", "End");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SaveTranslateTextAndAudioFile", "Failed for " + ex.Message);
            }
        }

        /// <summary>
        /// Try To SendToastRequest
        /// </summary>
        private void TryToSendToastRequest()
        {
            // Shows the save prompt only when at least one result file exists, at least one save
            // flag is set and SavePath is not empty; the prompt text is formatted with the base
            // path.
            Logger.Instance.Info(ClassName, nameof(TryToSendToastRequest), "Begin and the SaveTranslateFilePath is {0}", SavePath);
            try
            {
                if (!File.Exists(SavePath + ".txt") && !File.Exists(SavePath + ".wav"))
                {
                    return;
                }
                if (ToSaveTextFile || ToSaveAudioFile)
                {
                    if (!String.IsNullOrEmpty(SavePath))
                    {
                        String SavePrompt = String.Format(StringResources.SavePrompt, SavePath);
                        ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(
                            new Model.ChangeViewEventArgs()
                            {
                                FromView = ViewType.Translator,
                                ToView = ViewType.CustomToast,
                                Placement = EM_Placement.Screen,
                                MainMessage = SavePrompt
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(TryToSendToastRequest), "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, nameof(TryToSendToastRequest), "End");
        }

        #region ShowMessageDialog
        /// <summary>
        /// There is data to confirm when sentences are committed or a sentence is pending. In that
        /// case the answer from the message dialog subscriber is returned, and with no subscriber
        /// the result is false. With no data, the toast check and reset run here and true is
        /// returned.
        /// </summary>
        private bool ShowDialog(object obj, bool isClose)
        {
            Logger.Instance.Info(ClassName, "ShowDialog", "Start");
            bool IsClosed = false;
            if (this.TranslateItems.Count > 0 || !string.IsNullOrEmpty(this.CurrentTranslateItem.SentenceId))
            {
                if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
                {
                    if (ViewModelManager.Instance.ShowMessageDialogEvent(
                            new Model.ChangeViewEventArgs()
                            {
                                FromView = ViewType.Subtitle,
                                ToView = ViewType.MessageDialog,
                                Placement = EM_Placement.Screen,
                                MainMessage = StringResources.Subtitle_CloseConfrim_MainMessage,
                                Title = StringResources.Dialog_Confirm_Title,
                                MessageDialogType = Dialog_Type.Confirm,
                                ShowSaveFileCheck = true,
                                Sender = obj,
                                YesBtn_Text = StringResources.Translator_Sesstion_Close
                        }))
                    {
                        IsClosed = true;
                    }
                    else
                    {
                        IsClosed = false;
                    }
                }
            }
            else
            {
                TryToSendToastRequest();
                ClearSubtitleDatas();
                IsClosed = true;
            }
            Logger.Instance.Info(ClassName, "ShowDialog", "End, IsClosed={0}", IsClosed.ToString());
            return IsClosed;
        }
        #endregion

        private void ClearSubtitleDatas()
        {
            // CurrentTranslateItem is not reset here, so a pending sentence survives the clear.
            this.TranslateItems.Clear();
            this.SavePath = string.Empty;
            this.ToSaveAudioFile = false;
            this.ToSaveTextFile = false;
        }
    }
}
