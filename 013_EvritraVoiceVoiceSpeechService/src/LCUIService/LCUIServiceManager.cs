/*
 * Runs three speech tasks (translation, subtitle and voice input) through one singleton. For each
 * task it checks a start request, tracks the task's status and sends start and stop commands to
 * the speech service through SpeechServiceManager. Each task follows the same cycle. A protected
 * Start…Execute override rejects duplicates, sets the status to Starting and checks the audio mode
 * and the languages against the configured lists. A private helper then packs the request into a
 * ClientMessage and sends it on a pool thread. The engine's replies arrive through the public
 * Process…Message methods, which set the status to Started or Idle and raise the matching event,
 * while TryToStop…WhenDisconnect forces Idle locally. AudioInputModeConfig is one field written by
 * every task's start, and Initial seeds the language lists from LCUIServiceConfig when the
 * translation source list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceSpeechService.LCUIService
{
    /// <summary>
    /// Implements ILCUIService on top of SpeechService, using the status, language-config and
    /// Invoke…Event members it inherits rather than declaring its own. Callers reach the single
    /// instance only through Instance.
    /// </summary>
    internal class LCUIServiceManager : SpeechService, ILCUIService
    {
        #region Member

        /// <summary>
        /// Type name passed as the source tag on every log call in this class.
        /// </summary>
        private static String ClassName = typeof(LCUIServiceManager).Name;
        /// <summary>
        /// Created lazily on the first read of Instance and never replaced afterwards.
        /// </summary>
        private static LCUIServiceManager _sInstance = null;
        /// <summary>
        /// Guards only the creation of _sInstance; nothing else in the class takes this lock.
        /// </summary>
        private static object _sLock = new object();

        #endregion

        #region Singleton

        /// <summary>
        /// Double-checked locking. The outer null test lets every read after creation skip the
        /// lock. The inner test covers two threads that both saw null: the second thread to enter
        /// the lock finds the first thread's object and returns it instead of building another one.
        /// </summary>
        public static LCUIServiceManager Instance
        {
            get
            {
                if (null == _sInstance)
                {
                    lock (_sLock)
                    {
                        if (null == _sInstance)
                        {
                            _sInstance = new LCUIServiceManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a manager.
        /// </summary>
        private LCUIServiceManager()
        {
        }

        #endregion Singleton

        #region Public Override


        /// <summary>
        /// Sets the offered audio sources and seeds the language lists, then returns true. It
        /// returns false only when one of those steps throws, after logging the exception message.
        /// Calling it again is allowed: the source list is rebuilt and the seeding is skipped once
        /// the translation source list holds any entry.
        /// </summary>
        public override bool Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Start");

            bool ret = false;
            try
            {
                // Replaced rather than appended on each call, so repeated Initial calls do not
                // grow the list; microphone comes first, PC speaker second.
                AudioInputSources = new List<VoiceSourceType> { VoiceSourceType.Mic , VoiceSourceType.PCSpeaker };

                // Until UpdateVoiceToTextConfig hands in other lists, the languages are those
                // LCUIServiceConfig offers, each by its name.
                if (TranslationConfigInfo.FromLanguages.Count == 0)
                {
                    var config = LCUIServiceConfig.Instance;
                    // Translation lists go in the first argument and voice-input lists in the
                    // second. If the config returns a null list, Select throws
                    // ArgumentNullException, which lands in the catch below and makes Initial
                    // return false.
                    UpdateConfigInfo(ToConfigData(config.GetTranslationFromLanguages(), config.GetTranslationToLanguages()),
                                     ToConfigData(config.GetVoiceinputFromLanguages(), config.GetVoiceinputToLanguages()));
                }

                ret = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Initial", "Failed, exception={0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, "Initial", "End");
            return ret;
        }

        /// <summary>
        /// Wraps plain language strings as config items whose ID, Name and NativeName are all the
        /// same string, keeping the given order and any duplicates. For example, ["en", "fr"]
        /// becomes two items, the first {ID="en", Name="en", NativeName="en"}. The start methods
        /// match requests on ID with string ==, which is ordinal and case-sensitive, so a requested
        /// language must equal one of these strings exactly.
        /// </summary>
        private static LanguagesConfigData ToConfigData(List<string> fromLanguages, List<string> toLanguages)
        {
            return new LanguagesConfigData
            {
                FromLanguages = fromLanguages.Select(name => new LanguagesConfigItem { ID = name, Name = name, NativeName = name }).ToList(),
                ToLanguages = toLanguages.Select(name => new LanguagesConfigItem { ID = name, Name = name, NativeName = name }).ToList(),
            };
        }

        /// <summary>
        /// Stops translation and then voice input, each only when its status is not Idle. Both
        /// stops sit in one try, so if the first throws, the exception is logged and the second
        /// stop is not attempted. Errors are never rethrown to the caller.
        /// </summary>
        public override async Task UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Start");

            try
            {
                if (TranslationStatus != SpeechServiceStatus.Idle)
                {
                    await StopTranslation();
                }

                if (VoiceinputStatus != SpeechServiceStatus.Idle)
                {
                    await StopVoiceinput();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "UnInitial", "Failed, exception={0}", ex.Message);
            }
            Logger.Instance.Info(ClassName, "UnInitial", "End");
        }
        #endregion Public Override

        #region Translation :

        #region Preprocess :
        /// <summary>
        /// Checks and sends a translation start request. A true result means the command was sent
        /// or a start was already under way, not that the engine is running: the status stays
        /// Starting until ProcessTranslationMessage receives a Started report. Every false result
        /// goes through the block at the end, which resets the status to Idle and raises
        /// TaskStopped with ErrorCode "Start translate failed" and the collected message.
        /// </summary>
        protected override async Task<bool> StartTranslationExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            bool ret = false;
            String errorMSg = "";
            try
            {
                // The null-conditional chain lets a null languageConfig or a null language reach
                // this log line without throwing.
                Logger.Instance.Info(ClassName, "StartTranslationExecute", "Start, Audio={0}, From={1}, To={2}", audioInputMode.ToString(), languageConfig?.FromLanguage?.ToString(), languageConfig?.ToLanguage?.ToString());
                // Duplicate guard: a start while Starting or Started returns true without sending
                // anything. Only the Started case re-raises TaskStarted, so a late caller still
                // gets a confirmation; during Starting the engine's own reply will raise it later.
                if (TranslationStatus == SpeechServiceStatus.Started || TranslationStatus == SpeechServiceStatus.Starting)
                {
                    Logger.Instance.Info(ClassName, "StartTranslationExecute", "Already {0}, duplicate operation", TranslationStatus.ToString());
                    if (TranslationStatus == SpeechServiceStatus.Started)
                    {
                        InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                        {
                            Type = SpeechServiceEventType.TaskStarted,
                            Status = TranslationStatus,
                        });
                    }
                    return true;
                }

                // Set before the first await, so a second start made while the send is still
                // pending hits the duplicate guard instead of sending again.
                TranslationStatus = SpeechServiceStatus.Starting;

                InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                {
                    Type = SpeechServiceEventType.ServiceStatusChanged,
                    Status = TranslationStatus,
                    ErrorMsg = errorMSg
                });

                // Both values are stored before any check, so a rejected request still leaves them
                // as the current settings. StartTranslationPrivate reads them back from these
                // members, and the subtitle and voice-input starts write the same
                // AudioInputModeConfig field.
                AudioInputModeConfig = audioInputMode;
                TranslationLanguageConfig = languageConfig;

                //1 AudioInputMode
                if (audioInputMode == AudioInputMode.AUDIO_INPUT_INVALID)
                {
                    errorMSg = "Audio input mode is available.";
                    ret = false;
                }
                else
                {
                    ret = true;
                }
                //2 FromLanguage
                if (ret)
                {
                    // Each later check runs only while ret is true, so the first failing check
                    // decides the outcome and the message. A null source language is logged here
                    // but leaves errorMSg at its initial value, so the failure event carries that
                    // value rather than a "not supported" text.
                    if (TranslationLanguageConfig.FromLanguage == null)
                    {
                        Logger.Instance.Error(ClassName, "StartTranslationExecute", "TranslationLanguageConfig.FromLanguage is null");
                        ret = false;
                    }
                    else if (TranslationConfigInfo.FromLanguages.FirstOrDefault(item => item.ID == TranslationLanguageConfig.FromLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Source language is not supported";
                        ret = false;
                    }
                }
                //3 ToLanguage
                if (ret)
                {
                    // Same rule as the source check, applied to the target language and the
                    // ToLanguages list.
                    if (TranslationLanguageConfig.ToLanguage == null)
                    {
                        Logger.Instance.Error(ClassName, "StartTranslationExecute", "TranslationLanguageConfig.ToLanguage is null");
                        ret = false;
                    }
                    else if (TranslationConfigInfo.ToLanguages.FirstOrDefault(item => item.ID == TranslationLanguageConfig.ToLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Target language is not supported";
                        ret = false;
                    }
                }
                //4 Start Translation Core Process
                if (ret)
                {
                    // StartTranslationPrivate does not catch send errors, so an exception from the
                    // send lands in the catch below and its message replaces errorMSg.
                    var sRet = await StartTranslationPrivate(savingPathName);
                    if (sRet)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "CUI(Tencent) speech translation failed to start";
                        ret = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Reached by any exception in the try. Its message becomes the error text of the
                // TaskStopped event raised below.
                Logger.Instance.Info(ClassName, "StartTranslationExecute", "End, Status={0}, exception={1}", TranslationStatus, ex.Message);
                errorMSg = ex.Message;
                ret = false;
            }

            // Single exit for all failures, whether from validation, the send or an exception. A
            // status left at Starting by an early check is reset here, so a failed start never
            // stays Starting.
            if (!ret)
            {
                String errorCode = "Start translate failed";
                TranslationStatus = SpeechServiceStatus.Idle;

                InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                {
                    Type = SpeechServiceEventType.TaskStopped,
                    Status = TranslationStatus,
                    ErrorCode = errorCode,
                    ErrorMsg = errorMSg
                });
            }

            Logger.Instance.Info(ClassName, "StartTranslationExecute", "End, IsStarted={0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Sends a stop request and moves the status to Stopping. The move to Idle comes later,
        /// from a Stopped report in ProcessTranslationMessage or from
        /// TryToStopTranslationWhenDisconnect. Repeat calls are harmless: while Idle the method
        /// only re-raises TaskStopped, and while Stopping it returns with no event and no second
        /// message.
        /// </summary>
        protected override async Task StopTranslationExecute()
        {
            try
            {
                Logger.Instance.Info(ClassName, "StopTranslationExecute", "Start");
                if (TranslationStatus == SpeechServiceStatus.Idle || TranslationStatus == SpeechServiceStatus.Stopping)
                {
                    Logger.Instance.Info(ClassName, "StopTranslationExecute", "Already {0}, duplicate operation", TranslationStatus.ToString());
                    if (TranslationStatus == SpeechServiceStatus.Idle)
                    {
                        InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                        {
                            Type = SpeechServiceEventType.TaskStopped,
                            Status = TranslationStatus,
                        });
                    }
                    return;
                }

                // Set before the await, so another stop call made during the send hits the guard
                // above.
                TranslationStatus = SpeechServiceStatus.Stopping;

                InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                {
                    Type = SpeechServiceEventType.ServiceStatusStopping,
                    Status = TranslationStatus,
                });

                await StopTranslationPrivate();
                Logger.Instance.Info(ClassName, "StopTranslationExecute", "End");
            }
            catch (System.Exception ex)
            {
                // On an exception the stop message is sent once more. StopTranslationPrivate
                // catches its own send errors, so this retry does not throw out of the catch
                // block.
                await StopTranslationPrivate();
                Logger.Instance.Info(ClassName, "StopTranslationExecute", "End, exception={0}", ex.Message);
            }
        }
        #endregion Preprocess

        #region Private:
        /// <summary>
        /// Builds the Translation_Start command from the stored audio mode and languages and sends
        /// it. It returns true once the send task finishes; a send exception is not caught here and
        /// reaches StartTranslationExecute.
        /// </summary>
        private async Task<bool> StartTranslationPrivate(string savingPathName)
        {
            // WAVEIN maps to MIC, SPEECHMODE to SPEAKER and BOTH to BOTH. Any other mode stays
            // NON; the caller has already rejected AUDIO_INPUT_INVALID before this runs.
            InputSourceType mCUIsource = InputSourceType.NON;
            if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_WAVEIN)
            {
                mCUIsource = InputSourceType.MIC;
            }
            else if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_SPEECHMODE)
            {
                mCUIsource = InputSourceType.SPEAKER;
            }
            else if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_BOTH)
            {
                mCUIsource = InputSourceType.BOTH;
            }

            String sFromLan = TranslationLanguageConfig.FromLanguage;
            String sToLan = TranslationLanguageConfig.ToLanguage;

            var requestData = new TranslationRequestData
            {
                Source = mCUIsource,
                FromLanguage = sFromLan,
                ToLanguage = sToLan,
                SaveingPathName = savingPathName
            };

            // The request is wrapped together with a name and its runtime type, and placed in a
            // ClientMessage whose Msg and Command name the task and the action.
            var content = new ContentData
            {
                Name = "Translation",
                Content = requestData,
                ContentType = typeof(TranslationRequestData),
            };

            var cMessage = new ClientMessage
            {
                Msg = "Translation",
                Command = "Translation_Start",
                Content = content
            };

            // SendMessageToService runs on a thread-pool thread, so the calling thread is not held
            // during the send; the await still waits for the send to finish.
            await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });

            return true;
        }

        /// <summary>
        /// Sends Translation_Stop with no content. Send errors are logged and swallowed, so it
        /// returns true either way.
        /// </summary>
        private async Task<bool> StopTranslationPrivate()
        {
            try
            {
                var cMessage = new ClientMessage
                {
                    Msg = "Translation",
                    Command = "Translation_Stop"
                };


                await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ClassName, "StopTranslationPrivate", "Exception={0}", ex.Message);
            }

            return true;
        }
        #endregion Private:

        #region Processor :
        /// <summary>
        /// Applies one engine status report to TranslationStatus and raises the matching event.
        /// Messages whose payload is not a TranslationStatusContent are ignored, as are a null
        /// message or null content. Exceptions are logged and not rethrown, so they never reach the
        /// caller.
        /// </summary>
        public void ProcessTranslationMessage(ServiceMessage message, UInt16 serialnum)
        {
            try
            {
                var c = message?.Content?.Content as TranslationStatusContent;
                if (null == c)
                {
                    return;
                }

                EngineTranslationStatus status = c.Status;
                switch (status)
                {
                    case EngineTranslationStatus.Started:
                        // A Started report that carries an error code counts as a failed start:
                        // the status goes to Idle, but TaskStarted is still raised with the error
                        // fields. Listeners must therefore check Status or ErrorCode, not only the
                        // event type.
                        if (String.IsNullOrEmpty(c.ErrorCode))
                        {
                            TranslationStatus = SpeechServiceStatus.Started;
                        }
                        else
                        {
                            TranslationStatus = SpeechServiceStatus.Idle;
                        }
                        InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                        {
                            Type = SpeechServiceEventType.TaskStarted,
                            Status = TranslationStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineTranslationStatus.Translating:
                        // Text updates leave the status unchanged. BalValue keeps a non-negative
                        // intensity as is and turns any negative one into -1: 42 stays 42, and -7
                        // becomes -1. The nullable IsNew and IsEnd flags map null to false, and
                        // the whole raw message goes along in Data.
                        var arg = new ServiceTranslationEventArgs
                        {
                            BalValue = c.Intensity >= 0 ? c.Intensity : -1,
                            SentenceId = c?.Data?.SentenceId,
                            IsNewSentence = c?.Data?.IsNew == true ? true : false,
                            IsEnd = c?.Data?.IsEnd == true ? true : false,
                            Type = SpeechServiceEventType.DataProcessing,
                            Status = TranslationStatus,
                            SourceText = c?.Data?.SourceText,
                            TargetText = c?.Data?.TargetText,
                            CurrentTime = c?.Data?.CurrentTime,
                            CurrentOffset = c?.Data?.CurrentOffset,
                            Data = message,
                        };
                        InvokeTranslationEvent(this, arg);
                        break;

                    // A failed start and a normal stop are handled alike: the status becomes Idle
                    // and TaskStopped carries the engine's error fields. This is the path that
                    // ends a Stopping status set by StopTranslationExecute.
                    case EngineTranslationStatus.StartFailed:
                    case EngineTranslationStatus.Stopped:
                        TranslationStatus = SpeechServiceStatus.Idle;
                        InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                        {
                            Type = SpeechServiceEventType.TaskStopped,
                            Status = TranslationStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineTranslationStatus.Sound:
                        // Sound reports pass the raw intensity, without the negative-to-minus-one
                        // rule used for BalValue, and leave the status unchanged.
                        var arg2 = new ServiceTranslationEventArgs
                        {
                            Type = SpeechServiceEventType.TranslationSoundInsensitive,
                            Status = TranslationStatus,
                            SoundIntensity = c.Intensity,
                        };
                        InvokeTranslationEvent(this, arg2);
                        break;
                    // Any other engine status is ignored, with no event and no status change.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ProcessTranslationMessage", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Used when the connection is lost: sets the status to Idle locally and raises TaskStopped
        /// without sending any stop message. The Idle check means repeat calls raise at most one
        /// event until the next start.
        /// </summary>
        public void TryToStopTranslationWhenDisconnect()
        {
            if (TranslationStatus != SpeechServiceStatus.Idle)
            {
                TranslationStatus = SpeechServiceStatus.Idle;
                InvokeTranslationEvent(this, new ServiceTranslationEventArgs
                {
                    Type = SpeechServiceEventType.TaskStopped,
                    Status = TranslationStatus
                });
            }
        }
        #endregion Processor

        #endregion Translation

        #region Subtitle :

        #region Preprocess :
        /// <summary>
        /// Same steps as StartTranslationExecute, run against SubtitleStatus,
        /// SubtitleLanguageConfig and the subtitle language lists. It uses the Subservice… event
        /// types and "Start subtitle failed" as the failure code. True again means only that the
        /// command was sent; ProcessSubtitleMessage moves the status on from Starting.
        /// </summary>
        protected override async Task<bool> StartSubtitleExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            bool ret = false;
            String errorMSg = "";
            try
            {
                Logger.Instance.Info(ClassName, "StartSubtitleExecute", "Start, Audio={0}, From={1}, To={2}", audioInputMode.ToString(), languageConfig?.FromLanguage?.ToString(), languageConfig?.ToLanguage?.ToString());
                // Duplicate guard: a start while Starting or Started returns true and sends
                // nothing; only Started re-raises SubserviceStarted.
                if (SubtitleStatus == SpeechServiceStatus.Started || SubtitleStatus == SpeechServiceStatus.Starting)
                {
                    Logger.Instance.Info(ClassName, "StartSubtitleExecute", "Already {0}, duplicate operation", SubtitleStatus.ToString());
                    if (SubtitleStatus == SpeechServiceStatus.Started)
                    {
                        InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                        {
                            Type = SpeechServiceEventType.SubserviceStarted,
                            Status = SubtitleStatus,
                        });
                    }
                    return true;
                }

                // Set before the first await, so a second start made during the send is caught by
                // the guard above.
                SubtitleStatus = SpeechServiceStatus.Starting;

                InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                {
                    Type = SpeechServiceEventType.SubservicenStatusChanged,
                    Status = SubtitleStatus,
                    ErrorMsg = errorMSg
                });

                // Overwrites the shared audio mode that a translation or voice-input start may
                // have set. StartSubtitlePrivate reads this field, so it must be assigned before
                // that call.
                AudioInputModeConfig = audioInputMode;
                SubtitleLanguageConfig = languageConfig;

                //1 AudioInputMode
                if (audioInputMode == AudioInputMode.AUDIO_INPUT_INVALID)
                {
                    errorMSg = "Audio input mode is available.";
                    ret = false;
                }
                else
                {
                    ret = true;
                }

                //2 FromLanguage
                if (ret)
                {
                    // As in translation, a null source language is logged without setting
                    // errorMSg, while an unknown one is reported as not supported.
                    if (SubtitleLanguageConfig.FromLanguage == null)
                    {
                        Logger.Instance.Error(ClassName, "StartSubtitleExecute", "SubtitleLanguageConfig.FromLanguage is null");
                        ret = false;
                    }
                    else if (SubtitleConfigInfo.FromLanguages.FirstOrDefault(item => item.ID == SubtitleLanguageConfig.FromLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Source language is not supported";
                        ret = false;
                    }
                }
                //3 ToLanguage
                if (ret)
                {
                    if (SubtitleLanguageConfig.ToLanguage == null)
                    {
                        Logger.Instance.Error(ClassName, "StartSubtitleExecute", "SubtitleLanguageConfig.ToLanguage is null");
                        ret = false;
                    }
                    else if (SubtitleConfigInfo.ToLanguages.FirstOrDefault(item => item.ID == SubtitleLanguageConfig.ToLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Target language is not supported";
                        ret = false;
                    }
                }
                //4 Start Subtitle Core Process
                if (ret)
                {
                    // A send exception is not caught by StartSubtitlePrivate and reaches the catch
                    // below.
                    var sRet = await StartSubtitlePrivate(savingPathName);
                    if (sRet)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "CUI(Tencent) speech translation failed to start";
                        ret = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in the try ends here; its message becomes the error text of the
                // stop event below.
                Logger.Instance.Info(ClassName, "StartSubtitleExecute", "End, Status={0}, exception={1}", SubtitleStatus, ex.Message);
                errorMSg = ex.Message;
                ret = false;
            }

            // Single failure exit: resets a Starting status to Idle and raises SubserviceStopped
            // with the failure code and message.
            if (!ret)
            {
                String errorCode = "Start subtitle failed";
                SubtitleStatus = SpeechServiceStatus.Idle;

                InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                {
                    Type = SpeechServiceEventType.SubserviceStopped,
                    Status = SubtitleStatus,
                    ErrorCode = errorCode,
                    ErrorMsg = errorMSg
                });
            }

            Logger.Instance.Info(ClassName, "StartSubtitleExecute", "End, IsStarted={0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Mirrors StopTranslationExecute for subtitles. Status stays Stopping until
        /// ProcessSubtitleMessage sees StartFailed or Stopped, or until
        /// TryToStopSubtitleWhenDisconnect runs; a second stop while Idle only re-raises
        /// SubserviceStopped.
        /// </summary>
        protected override async Task StopSubtitleExecute()
        {
            try
            {
                Logger.Instance.Info(ClassName, "StopSubtitleExecute", "Start");
                if (SubtitleStatus == SpeechServiceStatus.Idle || SubtitleStatus == SpeechServiceStatus.Stopping)
                {
                    Logger.Instance.Info(ClassName, "StopSubtitleExecute", "Already {0}, duplicate operation", SubtitleStatus.ToString());
                    if (SubtitleStatus == SpeechServiceStatus.Idle)
                    {
                        InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                        {
                            Type = SpeechServiceEventType.SubserviceStopped,
                            Status = SubtitleStatus,
                        });
                    }
                    return;
                }

                // Set before the await, so overlapping stop calls return through the guard.
                SubtitleStatus = SpeechServiceStatus.Stopping;

                InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                {
                    Type = SpeechServiceEventType.SubserviceStatusStopping,
                    Status = SubtitleStatus,
                });

                await StopSubtitlePrivate();
                Logger.Instance.Info(ClassName, "StopSubtitleExecute", "End");
            }
            catch (System.Exception ex)
            {
                // Retries the stop message after an exception; StopSubtitlePrivate swallows its
                // own send errors.
                await StopSubtitlePrivate();
                Logger.Instance.Info(ClassName, "StopSubtitleExecute", "End, exception={0}", ex.Message);
            }
        }
        #endregion Preprocess

        #region Private:
        /// <summary>
        /// Same as StartTranslationPrivate, but it sends SubtitleRequestData with the Subtitle name
        /// and the Subtitle_Start command. The audio mode maps to the same MIC, SPEAKER, BOTH and
        /// NON values.
        /// </summary>
        private async Task<bool> StartSubtitlePrivate(string savingPathName)
        {
            InputSourceType mCUIsource = InputSourceType.NON;
            if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_WAVEIN)
            {
                mCUIsource = InputSourceType.MIC;
            }
            else if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_SPEECHMODE)
            {
                mCUIsource = InputSourceType.SPEAKER;
            }
            else if (AudioInputModeConfig == AudioInputMode.AUDIO_INPUT_BOTH)
            {
                mCUIsource = InputSourceType.BOTH;
            }

            String sFromLan = SubtitleLanguageConfig.FromLanguage;
            String sToLan = SubtitleLanguageConfig.ToLanguage;

            var requestData = new SubtitleRequestData
            {
                Source = mCUIsource,
                FromLanguage = sFromLan,
                ToLanguage = sToLan,
                SaveingPathName = savingPathName
            };

            var content = new ContentData
            {
                Name = "Subtitle",
                Content = requestData,
                ContentType = typeof(SubtitleRequestData),
            };

            var cMessage = new ClientMessage
            {
                Msg = "Subtitle",
                Command = "Subtitle_Start",                
                Content = content
            };

            // Sent on a pool thread and awaited; a send exception propagates to
            // StartSubtitleExecute.
            await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });

            return true;
        }

        /// <summary>
        /// Sends Subtitle_Stop with no payload, logs and swallows send errors, and returns true
        /// either way.
        /// </summary>
        private async Task<bool> StopSubtitlePrivate()
        {
            try
            {
                var cMessage = new ClientMessage
                {
                    Msg = "Subtitle",
                    Command = "Subtitle_Stop"
                };

                await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ClassName, "StopSubtitlePrivate", "Exception={0}", ex.Message);
            }

            return true;
        }
        #endregion Private:

        #region Processor :
        /// <summary>
        /// Applies one subtitle report to SubtitleStatus and raises the matching Subservice… event.
        /// Payloads that are not SubtitleStatusContent are ignored, and exceptions are logged
        /// without reaching the caller.
        /// </summary>
        public void ProcessSubtitleMessage(ServiceMessage message, UInt16 serialnum)
        {
            try
            {
                var c = message?.Content?.Content as SubtitleStatusContent;
                if (null == c)
                {
                    return;
                }

                EngineSubtitleStatus status = c.Status;
                switch (status)
                {
                    case EngineSubtitleStatus.Started:
                        // A Started report carrying an error code sets the status to Idle yet
                        // still raises SubserviceStarted, so listeners must check Status or
                        // ErrorCode.
                        if (String.IsNullOrEmpty(c.ErrorCode))
                        {
                            SubtitleStatus = SpeechServiceStatus.Started;
                        }
                        else
                        {
                            SubtitleStatus = SpeechServiceStatus.Idle;
                        }
                        InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                        {
                            Type = SpeechServiceEventType.SubserviceStarted,
                            Status = SubtitleStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineSubtitleStatus.Translating:
                        // Leaves the status unchanged. A negative intensity becomes -1 in
                        // BalValue, null IsNew and IsEnd flags become false, and the raw message
                        // is attached in Data.
                        var arg = new ServiceSubtitleEventArgs
                        {
                            BalValue = c.Intensity >= 0 ? c.Intensity : -1,
                            SentenceId = c?.Data?.SentenceId,
                            IsNewSentence = c?.Data?.IsNew == true ? true : false,
                            IsEnd = c?.Data?.IsEnd == true ? true : false,
                            Type = SpeechServiceEventType.SubserviceDataProcessing,
                            Status = SubtitleStatus,
                            SourceText = c?.Data?.SourceText,
                            TargetText = c?.Data?.TargetText,
                            CurrentTime = c?.Data?.CurrentTime,
                            CurrentOffset = c?.Data?.CurrentOffset,
                            Data = message,
                        };
                        InvokeSubtitleEvent(this, arg);                       
                        break;

                    case EngineSubtitleStatus.StartFailed:
                    case EngineSubtitleStatus.Stopped:
                        // Unlike the translation path, these reports are logged before the status
                        // is set to Idle.
                        Logger.Instance.Info(ClassName, "ProcessSubtitleMessage", String.Format("Subtitle Status is {0}",c.Status));
                        SubtitleStatus = SpeechServiceStatus.Idle;
                        InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                        {
                            Type = SpeechServiceEventType.SubserviceStopped,
                            Status = SubtitleStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineSubtitleStatus.Sound:
                        // Raw intensity, without the BalValue adjustment; status unchanged.
                        var arg2 = new ServiceSubtitleEventArgs
                        {
                            Type = SpeechServiceEventType.SubserviceSoundInsensitive,
                            Status = SubtitleStatus,
                            SoundIntensity = c.Intensity,
                        };
                        InvokeSubtitleEvent(this, arg2);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ProcessSubtitleMessage", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Local-only reset on connection loss: no stop message is sent, and at most one
        /// SubserviceStopped is raised until the next start.
        /// </summary>
        public void TryToStopSubtitleWhenDisconnect()
        {
            if (SubtitleStatus != SpeechServiceStatus.Idle)
            {
                SubtitleStatus = SpeechServiceStatus.Idle;
                InvokeSubtitleEvent(this, new ServiceSubtitleEventArgs
                {
                    Type = SpeechServiceEventType.SubserviceStopped,
                    Status = SubtitleStatus
                });
            }
        }

        #endregion Processor

        #endregion Subtitle

        #region Voice input

        #region Preprocess :
        /// <summary>
        /// Same cycle as the other two starts, with no saving path and no explicit null checks on
        /// the languages. The log line dereferences languageConfig and both languages directly, so
        /// a null in any of them throws into the catch, and the method ends in Idle with
        /// VoiceinputStop.
        /// </summary>
        protected override async Task<bool> StartVoiceinputExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig)
        {
            bool ret = false;
            String errorMSg = "";
            try
            {
                Logger.Instance.Info(ClassName, "StartVoiceinputExecute", "Start, Audio={0}, From={1}, To={2}", audioInputMode.ToString(), languageConfig.FromLanguage.ToString(), languageConfig.ToLanguage.ToString());
                // Duplicate guard: Starting or Started returns true with no send; only Started
                // re-raises VoiceinputStart.
                if (VoiceinputStatus == SpeechServiceStatus.Started || VoiceinputStatus == SpeechServiceStatus.Starting)
                {
                    Logger.Instance.Info(ClassName, "StartVoiceinputExecute", "Already {0}, duplicate operation", VoiceinputStatus.ToString());
                    if (VoiceinputStatus == SpeechServiceStatus.Started)
                    {
                        InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                        {
                            Type = SpeechServiceEventType.VoiceinputStart,
                            Status = VoiceinputStatus,
                        });
                    }
                    return true;
                }

                // Set before the first await, so a second start made during the send hits the
                // guard above.
                VoiceinputStatus = SpeechServiceStatus.Starting;

                InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                {
                    Type = SpeechServiceEventType.VoiceinputStatusChanged,
                    Status = VoiceinputStatus,
                    ErrorMsg = errorMSg
                });

                // Writes the shared audio mode field, although StartVoiceinputPrivate does not
                // read it.
                AudioInputModeConfig = audioInputMode;
                VoiceinputLanguageConfig = languageConfig;

                //1 AudioInputMode
                if (audioInputMode == AudioInputMode.AUDIO_INPUT_INVALID)
                {
                    errorMSg = "Audio input mode is available.";
                    ret = false;
                }
                else
                {
                    ret = true;
                }

                //2 FromLanguage
                if (ret)
                {
                    // No separate null test: a null language is compared with each ID and fails as
                    // not supported unless some item has a null ID.
                    if (VoiceinputConfigInfo.FromLanguages.FirstOrDefault(item => item.ID == VoiceinputLanguageConfig.FromLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Source language is not supported";
                        ret = false;
                    }
                }
                //3 ToLanguage
                if (ret)
                {
                    // Target language must exactly match an ID in
                    // VoiceinputConfigInfo.ToLanguages.
                    if (VoiceinputConfigInfo.ToLanguages.FirstOrDefault(item => item.ID == VoiceinputLanguageConfig.ToLanguage) != null)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Target language is not supported";
                        ret = false;
                    }
                }
                //4 Start Voiceinput Core Process
                if (ret)
                {
                    // A send exception is not caught in StartVoiceinputPrivate and reaches the
                    // catch below.
                    var sRet = await StartVoiceinputPrivate();
                    if (sRet)
                    {
                        ret = true;
                    }
                    else
                    {
                        errorMSg = "Voiceinput failed to start";
                        ret = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // This catch does not copy the exception message into errorMSg. The stop event
                // below carries the last validation message, or the initial value, rather than the
                // exception text.
                Logger.Instance.Info(ClassName, "StartVoiceinputExecute", "End, Status={0}, exception={1}", VoiceinputStatus, ex.Message);
                ret = false;
            }

            // The failure event here has no ErrorCode, unlike the subtitle and translation failure
            // events.
            if (!ret)
            {
                VoiceinputStatus = SpeechServiceStatus.Idle;

                InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                {
                    Type = SpeechServiceEventType.VoiceinputStop,
                    Status = VoiceinputStatus,
                    ErrorMsg = errorMSg
                });
            }
            Logger.Instance.Info(ClassName, "StartVoiceinputExecute", "End, Ret={0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Mirrors the other stop methods for voice input. Status stays Stopping until
        /// ProcessVoiceinputMessage sees StartFailed or Stopped, or until
        /// TryToStopVoiceinputWhenDisconnect runs.
        /// </summary>
        protected override async Task StopVoiceinputExecute()
        {
            try
            {
                Logger.Instance.Info(ClassName, "StopVoiceinputExecute", "Start");
                if (VoiceinputStatus == SpeechServiceStatus.Idle || VoiceinputStatus == SpeechServiceStatus.Stopping)
                {
                    Logger.Instance.Info(ClassName, "StopVoiceinputExecute", "Already {0}, duplicate operation", VoiceinputStatus.ToString());
                    if (VoiceinputStatus == SpeechServiceStatus.Idle)
                    {
                        InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                        {
                            Type = SpeechServiceEventType.VoiceinputStop,
                            Status = VoiceinputStatus,
                        });
                    }
                    return;
                }

                // Set before the await, so another stop during the send returns through the guard.
                VoiceinputStatus = SpeechServiceStatus.Stopping;

                InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                {
                    Type = SpeechServiceEventType.VoiceinputStatusStoping,
                    Status = VoiceinputStatus,
                });

                await StopVoiceinputPrivate();
                Logger.Instance.Info(ClassName, "StopVoiceinputExecute", "End");
            }
            catch (System.Exception ex)
            {
                // After the retried stop message, VoiceinputStatusStoping is raised again with
                // whatever the status is at that point. The other two stop methods raise no event
                // in their catch.
                await StopVoiceinputPrivate();
                InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                {
                    Type = SpeechServiceEventType.VoiceinputStatusStoping,
                    Status = VoiceinputStatus,
                });
                Logger.Instance.Info(ClassName, "StopVoiceinputExecute", "End, exception={0}", ex.Message);
            }
        }
        #endregion Preprocess

        #region Private:
        /// <summary>
        /// Sends only the two languages under the VoiceInput_Start command. No audio source or
        /// saving path is part of a voice-input request. It returns true once the send finishes;
        /// send exceptions reach the caller.
        /// </summary>
        private async Task<bool> StartVoiceinputPrivate()
        {
            String sFromLan = VoiceinputLanguageConfig.FromLanguage;
            String sToLan = VoiceinputLanguageConfig.ToLanguage;

            var requestData = new VoiceInputRequestData
            {
                FromLanguage = sFromLan,
                ToLanguage = sToLan
            };

            var content = new ContentData
            {
                Name = "VoiceInput",
                Content = requestData,
                ContentType = typeof(VoiceInputRequestData),
            };

            var cMessage = new ClientMessage
            {
                Msg = "VoiceInput",
                Command = "VoiceInput_Start",
                Content = content
            };

            await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });

            return true;
        }

        /// <summary>
        /// Sends VoiceInput_Stop with no payload; errors are logged and swallowed, and it returns
        /// true either way.
        /// </summary>
        private async Task<bool> StopVoiceinputPrivate()
        {
            try
            {
                var cMessage = new ClientMessage
                {
                    Msg = "VoiceInput",
                    Command = "VoiceInput_Stop"
                };


                await Task.Run(() => { SpeechServiceManager.Instance.SendMessageToService(cMessage); });
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ClassName, "StopVoiceinputPrivate", "Exception={0}", ex.Message);
            }

            return true;
        }
        #endregion Private:

        #region Processor :
        /// <summary>
        /// Applies one voice-input report to VoiceinputStatus and raises the matching Voiceinput…
        /// event. Payloads that are not VoiceInputStatusContent are ignored, and exceptions are
        /// logged rather than rethrown.
        /// </summary>
        public void ProcessVoiceinputMessage(ServiceMessage message, UInt16 serialnum)
        {
            try
            {
                var c = message?.Content?.Content as VoiceInputStatusContent;
                if (null == c)
                {
                    return;
                }

                EngineVoiceInputStatus status = c.Status;
                switch (status)
                {
                    case EngineVoiceInputStatus.Start:
                        // A Start report carrying an error code sets the status to Idle yet still
                        // raises VoiceinputStart with the error fields.
                        if (String.IsNullOrEmpty(c.ErrorCode))
                        {
                            VoiceinputStatus = SpeechServiceStatus.Started;
                        }
                        else
                        {
                            VoiceinputStatus = SpeechServiceStatus.Idle;
                        }
                        InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                        {
                            Type = SpeechServiceEventType.VoiceinputStart,
                            Status = VoiceinputStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineVoiceInputStatus.Translating:
                        // Status unchanged. Negative intensities become -1, and null flags become
                        // false. Unlike the other two tasks, no CurrentTime or CurrentOffset is
                        // copied into the event.
                        var arg = new ServiceVoiceinputEventArgs
                        {
                            BalValue = c.Intensity >= 0 ? c.Intensity : -1,
                            SentenceId = c?.Data?.SentenceId,
                            IsNewSentence = c?.Data?.IsNew == true ? true : false,
                            IsEnd = c?.Data?.IsEnd == true ? true : false,
                            Type = SpeechServiceEventType.VoiceinputDataProcessing,
                            Status = VoiceinputStatus,
                            SourceText = c?.Data?.SourceText,
                            TargetText = c?.Data?.TargetText,
                            Data = message,
                        };
                        InvokeVoiceinputEvent(this, arg);
                        break;

                    // A failed start and a normal stop both end in Idle with VoiceinputStop
                    // carrying the engine's error fields.
                    case EngineVoiceInputStatus.StartFailed:
                    case EngineVoiceInputStatus.Stopped:
                        VoiceinputStatus = SpeechServiceStatus.Idle;
                        InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                        {
                            Type = SpeechServiceEventType.VoiceinputStop,
                            Status = VoiceinputStatus,
                            ErrorMsg = c.ErrorMsg,
                            ErrorCode = c.ErrorCode
                        });
                        break;

                    case EngineVoiceInputStatus.Sound:
                        // Raw intensity, without the BalValue adjustment; status unchanged.
                        var arg2 = new ServiceVoiceinputEventArgs
                        {
                            Type = SpeechServiceEventType.VoiceinputSoundInsensitive,
                            Status = VoiceinputStatus,
                            SoundIntensity = c.Intensity,
                        };
                        InvokeVoiceinputEvent(this, arg2);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ProcessVoiceinputMessage", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Local-only reset on connection loss: no stop message is sent, and repeat calls raise at
        /// most one VoiceinputStop until the next start.
        /// </summary>
        public void TryToStopVoiceinputWhenDisconnect()
        {
            if (VoiceinputStatus != SpeechServiceStatus.Idle)
            {
                VoiceinputStatus = SpeechServiceStatus.Idle;
                InvokeVoiceinputEvent(this, new ServiceVoiceinputEventArgs
                {
                    Type = SpeechServiceEventType.VoiceinputStop,
                    Status = VoiceinputStatus
                });
            }
        }
        #endregion Processor
        #endregion Voice input
    }
}
