/*
 * Records user-interface events as tracking calls. Each public method builds a list of key/value
 * pairs that starts with the two common entries from GetLudpInfo, adds any event-specific entries,
 * and passes a category, an action name and the list to LudpWapper.Instance.Track. Callers reach
 * the class through the lazily created Instance, and the first access runs GetQUATAVIKLudpConfig.
 * That method loads first-use flags and timestamps from a local profile-style file, or creates the
 * file and marks every feature as not yet used. Within this class, only the three VoiceService
 * methods that take isFirstTime write a first-use time back through
 * WriteQUATAVIKLudpConfigToLocal, and the next start of the process reads it again.
 */
using Evritra.Voice.Common.LUDP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace Evritra.Voice.Common.LUDP
{
    public class QUATAVIKLudp : ILVALudp
    {
        /// <summary>
        /// Public field that GetLudpInfo reads on every event: true gives UserType "Login" and
        /// false gives "Logout". Nothing in this class assigns it, so it stays false until the
        /// owning code sets it, and each payload reflects its value at the moment of the call.
        /// </summary>
        public bool IsLoginIn;
        /// <summary>
        /// Each feature has a bool flag and a matching DateTimeOffset below. GetQUATAVIKLudpConfig
        /// sets a flag to false when a stored first-use time parses, and to true when the time is
        /// missing or unreadable.
        /// </summary>
        public bool IsTranslatorDisplayFT { get; set; }
        public bool IsTranslatorTranslationStartClickFT { get; set; }
        public bool IsSubtitleDisplayFT { get; set; }
        public bool IsSubtitleTranslationStartClickFT { get; set; }
        public bool IsVoiceToTextDisplayFT { get; set; }
        public bool IsVoiceToTextVoiceStartClickFT { get; set; }
        public bool IsVoiceServiceTriggerFT { get; set; }
        public bool IsVoiceServiceDisplayFT { get; set; }
        public bool IsVoiceServiceVoiceStartClickFT { get; set; }
        public bool IsVoiceServiceInputTextClickFT { get; set; }
        /// <summary>
        /// Pairs with SettingDisplayFT and is loaded from the "Setting" section, key
        /// "Setting_Display_FirstTime". The member names differ in spelling, so a search for one
        /// will not find the other.
        /// </summary>
        public bool IsSeetingDisplayFT { get; set; }

        /// <summary>
        /// Filled by GetQUATAVIKLudpConfig from the creation time of GlobalPresenter.exe.
        /// Ludp_VoiceService_Trigger subtracts it from the caller's current time to report how long
        /// after setup the first trigger happened.
        /// </summary>
        public DateTimeOffset AppSetupTime;

        /// <summary>
        /// These timestamps keep their default value unless GetQUATAVIKLudpConfig parses a stored
        /// entry or a VoiceService method records a first use. So a default value means "not
        /// loaded", not a real time.
        /// </summary>
        public DateTimeOffset TranslatorDisplayFT { get; set; }
        public DateTimeOffset TranslatorTranslationStartClickFT { get; set; }

        public DateTimeOffset SubtitleDisplayFT { get; set; }
        public DateTimeOffset SubtitleTranslationStartClickFT { get; set; }

        public DateTimeOffset VoiceToTextDisplayFT { get; set; }
        public DateTimeOffset VoiceToTextVoiceStartClickFT { get; set; }

        public DateTimeOffset VoiceServiceTriggerFT { get; set; }
        public DateTimeOffset VoiceServiceDisplayFT { get; set; }
        public DateTimeOffset VoiceServiceVoiceStartClickFT { get; set; }
        public DateTimeOffset VoiceServiceInputTextClickFT { get; set; }

        public DateTimeOffset SettingDisplayFT { get; set; }

        /// <summary>
        /// Static lock object that Instance uses, so concurrent first accesses create and load only
        /// one object.
        /// </summary>
        private static object _sLock = new object();
        /// <summary>
        /// Holds the single shared object. It stays null until the first read of Instance.
        /// </summary>
        private static QUATAVIKLudp _instance = null;

        /// <summary>
        /// Lazily created with double-checked locking. GetQUATAVIKLudpConfig runs inside the lock before
        /// the instance is returned, so no caller sees the flags before they are loaded. The
        /// instance is assigned before the config load completes, though, and a thread on the
        /// unlocked fast path can observe it during that window.
        /// </summary>
        public static QUATAVIKLudp Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        // Checked again inside the lock: a second thread that passed the outer
                        // check while the first was creating the object finds it already set and
                        // skips the creation and the load.
                        if (_instance == null)
                        {
                            _instance = new QUATAVIKLudp();

                            // The load runs once, on the thread that created the object. Any
                            // exception inside it is caught and logged there, so Instance still
                            // returns an object, and its flags may be only partly set.
                            _instance.GetQUATAVIKLudpConfig();
                        }
                    }
                }
                return _instance;
            }
        }

        #region translator

        public void Ludp_Translator_Display()
        {
            // A new list is built for every event, so entries added in one method never appear in
            // another event's payload.
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Track takes the category string, the action string and the list. Every method below
            // follows this same shape, and the strings are passed exactly as written.
            LudpWapper.Instance.Track("Translator", "Display", ldata);
        }

        public void Ludp_Translator_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "CloseClick", ldata);
        }

        public void Ludp_Translator_SourceLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "SourceLanguageClick", ldata);
        }

        public void Ludp_Translator_DestinationLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "DestinationLanguageClick", ldata);
        }

        public void Ludp_Translator_OutputClick(string outputStatus)
        {
            // A null, empty or whitespace-only status sends nothing at all, not even the common
            // entries.
            if (string.IsNullOrWhiteSpace(outputStatus))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The comparison is exact and case-sensitive. "Source" becomes "Original", "Target"
            // becomes "Translation" and "Both" becomes "Mixed". A value such as "source" matches
            // none of them.
            if (outputStatus.Equals("Source"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Original"));
            }
            else if (outputStatus.Equals("Target"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Translation"));
            }
            else if (outputStatus.Equals("Both"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Mixed"));
            }

            // When the status matches no branch, the event is still sent, only without an
            // OutputStatus entry.
            LudpWapper.Instance.Track("Translator", "OutputClick", ldata);
        }

        public void Ludp_Translator_MicStopClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "MicStopClick", ldata);
        }

        public void Ludp_Translator_MicStartClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "MicStartClick", ldata);
        }

        public void Ludp_Translator_StickOnClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "StickOnClick", ldata);
        }

        public void Ludp_Translator_StickOffClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "StickOffClick", ldata);
        }

        public void Ludp_Translator_SettingClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "SettingClick", ldata);
        }

        public void Ludp_Translator_ScreenClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "ScreenClick", ldata);
        }

        public void Ludp_Translator_EnlargeClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "EnlargeClick", ldata);
        }

        public void Ludp_Translator_ReduceClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Translator", "ReduceClick", ldata);
        }

        /// <summary>
        /// The two language arguments go into the payload unchanged, even if null. outputStatus has
        /// no blank check here, unlike Ludp_Translator_OutputClick, so a null value throws
        /// NullReferenceException at the first Equals, and nothing is tracked.
        /// </summary>
        public void Ludp_Translator_TranslationStartClick(string sourceConfigur, string destinationConfigur, bool micConfigur, string outputStatus)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("SourceConfigur", sourceConfigur));
            ldata.Add(new Tuple<string, string>("DestinationConfigur", destinationConfigur));
            // The bool becomes the text "On" or "Off".
            ldata.Add(new Tuple<string, string>("MicConfigur", micConfigur ? "On" : "Off"));
            // Uses the same Source/Target/Both mapping as Ludp_Translator_OutputClick. Any other
            // value leaves OutputStatus out.
            if (outputStatus.Equals("Source"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Original"));
            }
            else if (outputStatus.Equals("Target"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Translation"));
            }
            else if (outputStatus.Equals("Both"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Mixed"));
            }

            LudpWapper.Instance.Track("Translator", "TranslationStartClick", ldata);
        }

        public void Ludp_Translator_TranslationPauseClick(Double span)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The span is formatted with two decimals in the current culture. For example, 7.5
            // becomes "7.50" and 0 becomes "0.00", and some cultures use a comma as the separator.
            ldata.Add(new Tuple<string, string>("Time", span.ToString("0.00")));

            LudpWapper.Instance.Track("Translator", "TranslationPauseClick", ldata);
        }

        public void Ludp_Translator_TranslationStopClick(Double span)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Time", span.ToString("0.00")));

            LudpWapper.Instance.Track("Translator", "TranslationStopClick", ldata);
        }

        public void Ludp_Translator_ToastDisplay(string toast)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The toast text is stored under "Type" exactly as the caller passes it, without
            // mapping or a blank check.
            ldata.Add(new Tuple<string, string>("Type", toast));

            LudpWapper.Instance.Track("Translator", "ToastDisplay", ldata);
        }

        public void Ludp_Translator_SaveText(bool? isCheck)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Only an explicit true gives "Checked". Both false and null give "UnChecked", so an
            // indeterminate checkbox state is reported as unchecked.
            ldata.Add(new Tuple<string, string>("Type", isCheck == true ? "Checked" : "UnChecked"));

            LudpWapper.Instance.Track("Translator", "SaveText", ldata);
        }

        public void Ludp_Translator_SaveAudio(bool? isCheck)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Same three-way mapping as Ludp_Translator_SaveText, sent under a different action
            // name.
            ldata.Add(new Tuple<string, string>("Type", isCheck == true ? "Checked" : "UnChecked"));

            LudpWapper.Instance.Track("Translator", "SaveAudio", ldata);
        }

        #endregion

        #region subtitle

        /// <summary>
        /// The Subtitle events mirror the Translator ones. Only the category string differs, plus
        /// the parameter handling noted below.
        /// </summary>
        public void Ludp_Subtitle_Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "Display", ldata);
        }

        public void Ludp_Subtitle_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "CloseClick", ldata);
        }

        public void Ludp_Subtitle_SourceLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "SourceLanguageClick", ldata);
        }

        public void Ludp_Subtitle_DestinationLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "DestinationLanguageClick", ldata);
        }

        public void Ludp_Subtitle_OutputClick(string outputConfigur)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // There is no blank check here, so a null outputConfigur throws NullReferenceException
            // before Track is called. Non-matching text sends the event without OutputStatus.
            if (outputConfigur.Equals("Source"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Original"));
            }
            else if (outputConfigur.Equals("Target"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Translation"));
            }
            else if (outputConfigur.Equals("Both"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Mixed"));
            }

            LudpWapper.Instance.Track("Subtitle", "OutputClick", ldata);
        }

        public void Ludp_Subtitle_ColourClick(string color)
        {
            // A blank colour sends nothing. Any other text is stored under "ColourStatus" without
            // change.
            if (string.IsNullOrWhiteSpace(color))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("ColourStatus", color));

            LudpWapper.Instance.Track("Subtitle", "ColourClick", ldata);
        }

        public void Ludp_Subtitle_EnlargeClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "EnlargeClick", ldata);
        }

        public void Ludp_Subtitle_ReduceClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "ReduceClick", ldata);
        }

        public void Ludp_Subtitle_SettingClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "SettingClick", ldata);
        }

        public void Ludp_Subtitle_ScreenClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Subtitle", "ScreenClick", ldata);
        }

        public void Ludp_Subtitle_TranslationStartClick(string sourceConfigur, string destinationConfigur, string outputConfigur)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("SourceConfigur", sourceConfigur));
            ldata.Add(new Tuple<string, string>("DestinationConfigur", destinationConfigur));

            // This method matches "SourceText", "TargetText" and "BilingualText", while
            // Ludp_Subtitle_OutputClick matches "Source", "Target" and "Both". Passing one set's
            // values to the other method simply leaves OutputStatus out.
            if (outputConfigur.Equals("SourceText"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Original"));
            }
            else if (outputConfigur.Equals("TargetText"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Translation"));
            }
            else if (outputConfigur.Equals("BilingualText"))
            {
                ldata.Add(new Tuple<string, string>("OutputStatus", "Mixed"));
            }

            LudpWapper.Instance.Track("Subtitle", "TranslationStartClick", ldata);
        }

        public void Ludp_Subtitle_TranslationStopClick(Double span)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Unlike the Translator stop event, the span uses the default ToString with no fixed
            // decimals. For example, 12.5 gives "12.5" and 3 gives "3".
            ldata.Add(new Tuple<string, string>("Time", span.ToString()));

            LudpWapper.Instance.Track("Subtitle", "TranslationStopClick", ldata);
        }

        public void Ludp_Subtitle_ToastDisplay(string toast)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Type", toast));

            LudpWapper.Instance.Track("Subtitle", "ToastDisplay", ldata);
        }

        public void Ludp_Subtitle_SaveText(bool? isCheck)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Only true counts as "Checked". Null and false both give "UnChecked".
            ldata.Add(new Tuple<string, string>("Type", isCheck == true ? "Checked" : "UnChecked"));

            LudpWapper.Instance.Track("Subtitle", "SaveText", ldata);
        }

        public void Ludp_Subtitle_SaveAudio(bool? isCheck)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Type", isCheck == true ? "Checked" : "UnChecked"));

            LudpWapper.Instance.Track("Subtitle", "SaveAudio", ldata);
        }

        #endregion

        #region voice to text

        /// <summary>
        /// The VoiceToText events carry only the two common entries, except the start, stop and
        /// toast events below.
        /// </summary>
        public void Ludp_VoiceToText_Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceToText", "Display", ldata);
        }

        public void Ludp_VoiceToText_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceToText", "CloseClick", ldata);
        }

        public void Ludp_VoiceToText_SourceLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceToText", "SourceLanguageClick", ldata);
        }

        public void Ludp_VoiceToText_DestinationLanguageClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceToText", "DestinationLanguageClick", ldata);
        }

        public void Ludp_VoiceToText_SettingClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceToText", "SettingClick", ldata);
        }

        public void Ludp_VoiceToText_VoiceStartClick(string sourceConfigure, string destinationConfigur)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The source key is written "SourceConfigure", while the destination key and the other
            // features' keys use "SourceConfigur"/"DestinationConfigur". The key strings go out
            // exactly as typed.
            ldata.Add(new Tuple<string, string>("SourceConfigure", sourceConfigure));
            ldata.Add(new Tuple<string, string>("DestinationConfigur", destinationConfigur));

            LudpWapper.Instance.Track("VoiceToText", "VoiceStartClick", ldata);
        }

        public void Ludp_VoiceToText_VoiceStopClick(Double span)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Two-decimal, culture-dependent formatting, as in the Translator stop event.
            ldata.Add(new Tuple<string, string>("Time", span.ToString("0.00")));

            LudpWapper.Instance.Track("VoiceToText", "VoiceStopClick", ldata);
        }

        public void Ludp_VoiceToText_ToastDisplay(string toast)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Type", toast));

            LudpWapper.Instance.Track("VoiceToText", "ToastDisplay", ldata);
        }

        #endregion

        #region voice service

        /// <summary>
        /// The method does not read IsVoiceServiceTriggerFT itself. It trusts the isFirstTime
        /// argument, and on a first trigger it clears the flag and stores the time, so a caller
        /// that checks the flag before the next call will pass false.
        /// </summary>
        public void Ludp_VoiceService_Trigger(bool isFirstTime, DateTimeOffset currentTime, string triggerMode)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The bool becomes the text "True" or "False" under the key "FirstTime".
            ldata.Add(new Tuple<string, string>("FirstTime", isFirstTime ? "True" : "False"));
            if (isFirstTime)
            {
                // The flag is cleared before the write, so the in-memory state changes even if
                // WriteQUATAVIKLudpConfigToLocal later fails and only logs.
                IsVoiceServiceTriggerFT = false;
                // The first-use time is stored with ToString() using the current culture.
                // GetQUATAVIKLudpConfig parses it back with the current culture too, so a culture
                // change between runs can make the stored value unparsable, and the event is then
                // flagged as first-time again.
                VoiceServiceTriggerFT = DateTime.Now;

                // The section and key must match the names that GetQUATAVIKLudpConfig reads, so
                // the next start of the process loads this time and reports the trigger as not
                // first.
                WriteQUATAVIKLudpConfigToLocal(
                            "VoiceService",
                            "VoiceService_Trigger_FirstTime",
                            VoiceServiceTriggerFT.ToString());

                // Span is whole seconds since AppSetupTime, with fractions included and default
                // formatting. For example, setup at 10:00:00 and a currentTime of 10:02:30 give
                // 150 seconds, sent as "150". The currentTime argument is used here, while the
                // stored first-use time comes from DateTime.Now.
                ldata.Add(new Tuple<string, string>("Span", (currentTime - AppSetupTime).TotalSeconds.ToString()));
            }
            else
            {
                // Every trigger after the first reports a Span of "0", so the payload always has
                // this key.
                ldata.Add(new Tuple<string, string>("Span", "0"));
            }

            // Trigger modes fall into four reported values. "APP" becomes "MVA_APP", "HOTKEY"
            // becomes "MVA_KB", and four different inputs become "MVA_SW". Anything else,
            // including null, which a switch on a string sends to default without throwing,
            // becomes "MVA_OTHER".
            switch (triggerMode)
            {
                case "APP":
                    triggerMode = "MVA_APP";
                    break;
                case "HOTKEY":
                    triggerMode = "MVA_KB";
                    break;
                case "VOICE_SW":
                // An input that is already "MVA_SW" maps to itself here, so passing an already
                // mapped value is harmless for this group.
                case "MVA_DSP":
                case "MVA_SW":
                case "VOICEKEY":
                    triggerMode = "MVA_SW";
                    break;
                default:
                    triggerMode = "MVA_OTHER";
                    break;
            }
            ldata.Add(new Tuple<string, string>("TriggerMode", triggerMode));

            LudpWapper.Instance.Track("VoiceService", "Trigger", ldata);
        }

        public void Ludp_VoiceService_Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceService", "Display", ldata);
        }

        public void Ludp_VoiceService_CloseClick(Double span)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The span uses default ToString formatting, with no fixed decimals.
            ldata.Add(new Tuple<string, string>("Span", span.ToString()));

            LudpWapper.Instance.Track("VoiceService", "CloseClick", ldata);
        }

        public void Ludp_VoiceService_VoiceStartClick(bool isFirstTime)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("FirstTime", isFirstTime ? "True" : "False"));
            // Works like the trigger's first-use handling but adds no Span entry. The time goes
            // under "VoiceService_VoiceStartClick_FirstTime", which GetQUATAVIKLudpConfig reads on
            // the next start.
            if (isFirstTime)
            {
                IsVoiceServiceVoiceStartClickFT = false;
                VoiceServiceVoiceStartClickFT = DateTime.Now;

                WriteQUATAVIKLudpConfigToLocal(
                            "VoiceService",
                            "VoiceService_VoiceStartClick_FirstTime",
                            VoiceServiceVoiceStartClickFT.ToString());
            }

            LudpWapper.Instance.Track("VoiceService", "VoiceStartClick", ldata);
        }

        public void Ludp_VoiceService_InputTextClick(bool isFirstTime)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("FirstTime", isFirstTime ? "True" : "False"));
            // Same first-use pattern, stored under "VoiceService_InputTextClick_FirstTime". The
            // in-memory flag is cleared before the write is attempted.
            if (isFirstTime)
            {
                IsVoiceServiceInputTextClickFT = false;
                VoiceServiceInputTextClickFT = DateTime.Now;

                WriteQUATAVIKLudpConfigToLocal(
                            "VoiceService",
                            "VoiceService_InputTextClick_FirstTime",
                            VoiceServiceInputTextClickFT.ToString());
            }

            LudpWapper.Instance.Track("VoiceService", "InputTextClick", ldata);
        }

        public void Ludp_VoiceService_SettingClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceService", "SettingClick", ldata);
        }

        public void Ludp_VoiceService_FeedbackClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("VoiceService", "FeedbackClick", ldata);
        }

        public void Ludp_VoiceService_BannerClick(string type, string url, string skillInfo)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // "Type" is always added, even when null. The other two entries are added only when
            // they hold non-whitespace text, so a payload can have one, two or three extra
            // entries.
            ldata.Add(new Tuple<string, string>("Type", type));

            if (!string.IsNullOrWhiteSpace(url))
            {
                ldata.Add(new Tuple<string, string>("URL", $"{url}"));
            }
            if (!string.IsNullOrWhiteSpace(skillInfo))
            {
                ldata.Add(new Tuple<string, string>("SkillInfo", $"{skillInfo}"));
            }

            LudpWapper.Instance.Track("VoiceService", "BannerClick", ldata);
        }

        #endregion

        #region setting

        public void Ludp_Setting_Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "Display", ldata);
        }

        public void Ludp_Setting_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "CloseClick", ldata);
        }

        public void Ludp_Setting_UpdateClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "UpdateClick", ldata);
        }

        public void Ludp_Setting_ClickIconFunction(string function)
        {
            // A blank function name sends nothing. Otherwise the name goes under "Function"
            // unchanged.
            if (string.IsNullOrWhiteSpace(function))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Function", function));

            LudpWapper.Instance.Track("Setting", "ClickIconFunction", ldata);
        }

        public void Ludp_Setting_FeedbackClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "FeedbackClick", ldata);
        }

        public void Ludp_Setting_AutoLaunchClick(Boolean isOn)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The bool becomes the text "On" or "Off" under the key "Switch". The same mapping is
            // used by the voice trigger switch below.
            ldata.Add(new Tuple<string, string>("Switch", isOn ? "On" : "Off"));

            LudpWapper.Instance.Track("Setting", "AutoLaunchClick", ldata);
        }

        public void Ludp_Setting_KeyShortcut(string function)
        {
            if (string.IsNullOrWhiteSpace(function))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Function", function));

            LudpWapper.Instance.Track("Setting", "KeyShortcut", ldata);
        }

        public void Ludp_Setting_VoiceTriggerClick(bool isOn)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Switch", isOn ? "On" : "Off"));

            LudpWapper.Instance.Track("Setting", "VoiceTriggerClick", ldata);
        }

        public void Ludp_Setting_VoiceWord(string word)
        {
            // A blank wake word is not tracked. Any other text is sent exactly as given under
            // "Word".
            if (string.IsNullOrWhiteSpace(word))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Word", word));

            LudpWapper.Instance.Track("Setting", "VoiceWord", ldata);
        }

        public void Ludp_Setting_VoiceWordSetting()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "VoiceWordSetting", ldata);
        }

        public void Ludp_Setting_TTSSetting(string tts)
        {
            // A blank TTS type sends nothing. Otherwise the text goes under "Type" unchanged.
            if (string.IsNullOrWhiteSpace(tts))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Type", tts));

            LudpWapper.Instance.Track("Setting", "TTSSetting", ldata);
        }

        public void Ludp_Setting_DetailClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "DetailClick", ldata);
        }

        public void Ludp_Setting_BuyClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "BuyClick", ldata);
        }

        public void Ludp_Setting_TranslatorSavePath()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "TranslatorSavePath", ldata);
        }

        public void Ludp_Setting_SubtitleSavePath()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Setting", "SubtitleSavePath", ldata);
        }

        public void Ludp_Setting_UpdateSetting(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }

            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Only the exact text "AutoUpdate" gives "Auto". Any other non-blank text, such as
            // "autoupdate" or "Manual", gives "Manual".
            ldata.Add(new Tuple<string, string>("Type", type.Equals("AutoUpdate") ? "Auto" : "Manual"));

            LudpWapper.Instance.Track("Setting", "UpdateSetting", ldata);
        }

        public void Ludp_Setting_CheckUpdate(bool isOn)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The bool is sent under "Type" as "On" or "Off", not under "Switch" as the other
            // Setting toggles are.
            ldata.Add(new Tuple<string, string>("Type", isOn ? "On" : "Off"));

            LudpWapper.Instance.Track("Setting", "CheckUpdate", ldata);
        }

        #endregion

        #region insufficient popup

        public void Ludp_InsufficientPopup_Popup(string mode, string sourceConfigur, string destinationConfigur)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // All three arguments are added as given, including null values, under "Mode",
            // "SourceConfigur" and "DestinationConfigur".
            ldata.Add(new Tuple<string, string>("Mode", mode));
            ldata.Add(new Tuple<string, string>("SourceConfigur", sourceConfigur));
            ldata.Add(new Tuple<string, string>("DestinationConfigur", destinationConfigur));

            LudpWapper.Instance.Track("InsufficientPopup", "Popup", ldata);
        }

        public void Ludp_InsufficientPopup_PurchaseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("InsufficientPopup", "PurchaseClick", ldata);
        }

        public void Ludp_InsufficientPopup_NextClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("InsufficientPopup", "NextClick", ldata);
        }

        public void Ludp_InsufficientPopup_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("InsufficientPopup", "CloseClick", ldata);
        }

        #endregion

        #region quit

        public void Ludp_Quit_IconClick()
        {
            // Parameterless events such as this one send only the UserType and Application
            // entries.
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Quit", "IconClick", ldata);
        }

        #endregion

        #region win event

        public void Ludp_WinEvent_IconHover()
        {
        }

        public void Ludp_WinEvent_IconLeftClick(string menuItemName)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The menu item name goes under "Function" unchanged. The right-click event below uses
            // the same key.
            ldata.Add(new Tuple<string, string>("Function", menuItemName));

            LudpWapper.Instance.Track("WinEvent", "IconLeftClick", ldata);
        }

        public void Ludp_WinEvent_IconRightClick(string menuItemName)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Function", menuItemName));

            LudpWapper.Instance.Track("WinEvent", "IconRightClick", ldata);
        }

        public void Ludp_WinEvent_Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "Display", ldata);
        }

        public void Ludp_WinEvent_VoiceClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "VoiceClick", ldata);
        }

        public void Ludp_WinEvent_TranslatorClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "TranslatorClick", ldata);
        }

        public void Ludp_WinEvent_SubtitleClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "SubtitleClick", ldata);
        }

        public void Ludp_WinEvent_VoiceToTextClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "VoiceToTextClick", ldata);
        }

        public void Ludp_WinEvent_SettingClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "SettingClick", ldata);
        }

        public void Ludp_WinEvent_QuitClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinEvent", "QuitClick", ldata);
        }

        #endregion

        #region toast

        public void Ludp_Toast_Template1_Display(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // Every toast event adds the caller's id under "Id".
            ldata.Add(new Tuple<string, string>("Id", id));

            // The category string "Toast_templete1" is passed to Track exactly as spelled. The
            // same spelling pattern is used for templates 2 to 4.
            LudpWapper.Instance.Track("Toast_templete1", "Display", ldata);
        }

        public void Ludp_Toast_Template1_ButtonA_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete1", "ButtonA_Click", ldata);
        }

        public void Ludp_Toast_Template1_ButtonB_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete1", "ButtonB_Click", ldata);
        }

        public void Ludp_Toast_Template2_Display(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete2", "Display", ldata);
        }

        public void Ludp_Toast_Template2_Image_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete2", "Image_Click", ldata);
        }

        public void Ludp_Toast_Template3_Display(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete3", "Display", ldata);
        }

        public void Ludp_Toast_Template3_ButtonA_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete3", "ButtonA_Click", ldata);
        }

        public void Ludp_Toast_Template3_ButtonB_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete3", "ButtonB_Click", ldata);
        }

        public void Ludp_Toast_Template4_Display(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete4", "Display", ldata);
        }

        public void Ludp_Toast_Template4_Button_Click(string id)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Id", id));

            LudpWapper.Instance.Track("Toast_templete4", "Button_Click", ldata);
        }

        #endregion

        #region uninstall

        public void Uninstall()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // This method uses the category "Uninstall" with the action "Display".
            LudpWapper.Instance.Track("Uninstall", "Display", ldata);
        }

        #endregion

        #region oobe

        public void Ludp_OOBE_PageDisplay(int pageNo)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The page number is sent as its decimal text. For example, page 6 gives "6".
            ldata.Add(new Tuple<string, string>("Page", pageNo.ToString()));

            LudpWapper.Instance.Track("OOBE", "PageDisplay", ldata);
        }

        public void Ludp_OOBE_PageCloseClick(int pageNo)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            ldata.Add(new Tuple<string, string>("Page", pageNo.ToString()));

            LudpWapper.Instance.Track("OOBE", "PageCloseClick", ldata);
        }

        public void Ludp_OOBE_Page6ChangeSetting()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("OOBE", "Page6ChangeSetting", ldata);
        }

        public void Ludp_OOBE_Page6NoConfirm()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("OOBE", "Page6NoConfirm", ldata);
        }

        public void Ludp_OOBE_Page6YesConfirm()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("OOBE", "Page6YesConfirm", ldata);
        }

        public void Ludp_OOBE_UpdateSetting(bool isOn)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The bool is sent as "On" or "Off" under the key "Page", the same key the page events
            // use for page numbers.
            ldata.Add(new Tuple<string, string>("Page", isOn ? "On" : "Off"));

            LudpWapper.Instance.Track("OOBE", "UpdateSetting", ldata);
        }

        #endregion

        #region VSIEvent

        public void Ludp_VSIEvent_StatusChange(string evritraId)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The id goes under "EvritraId" exactly as given, without a blank check.
            ldata.Add(new Tuple<string, string>("EvritraId", evritraId));

            LudpWapper.Instance.Track("VSIEvent", "StatusChange", ldata);
        }

        #endregion

        #region WinStore

        public void Ludp_WinStore_Display()
        {
            // The WinStore events carry only the two common entries.
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinStore", "Display", ldata);
        }

        public void Ludp_WinStore_CloseClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinStore", "CloseClick", ldata);
        }

        public void Ludp_WinStore_BuyClick()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("WinStore", "BuyClick", ldata);
        }

        #endregion

        #region launch

        public void Ludp_Launch_ServiceLaunch()
        {
            // Service and client launches share the "Launch" category and differ only by action
            // name.
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Launch", "ServiceLaunch", ldata);
        }

        public void Ludp_Launch_ClientLaunch()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Launch", "ClientLaunch", ldata);
        }

        #endregion

        #region CUIRequest

        public void Ludp_CUIRequest_RequestData(string name)
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            // The request name goes under "Name" unchanged, including null.
            ldata.Add(new Tuple<string, string>("Name", name));

            LudpWapper.Instance.Track("CUIRequest", "RequestData", ldata);
        }

        #endregion

        #region Update

        public void Ludp_Update_AutoUpdate()
        {
            // All Update events are parameterless and carry only the common entries. Only the
            // action string tells them apart.
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "AutoUpdate", ldata);
        }

        public void Ludp_Update_UpdateToastDisplay()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "UpdateToastDisplay", ldata);
        }

        public void Ludp_Update_Check32Display()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "Check32Display", ldata);
        }

        public void Ludp_Update_Check32Confirm()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "Check32Confirm", ldata);
        }

        public void Ludp_Update_Check32Close()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "Check32Close", ldata);
        }

        public void Ludp_Update_CheckUwpDisplay()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CheckUwpDisplay", ldata);
        }

        public void Ludp_Update_CheckUwpClose()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CheckUwpClose", ldata);
        }

        public void Ludp_Update_CheckUwpConfirm()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CheckUwpConfirm", ldata);
        }

        public void Ludp_Update_CheckUwpDetail()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CheckUwpDetail", ldata);
        }

        public void Ludp_Update_UpdateDisplay()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "UpdateDisplay", ldata);
        }

        public void Ludp_Update_UpdateClose()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "UpdateClose", ldata);
        }

        public void Ludp_Update_CompleteDisplay()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CompleteDisplay", ldata);
        }

        public void Ludp_Update_CompleteInstall()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CompleteInstall", ldata);
        }

        public void Ludp_Update_CompleteCancle()
        {
            List<Tuple<string, string>> ldata = this.GetLudpInfo();

            LudpWapper.Instance.Track("Update", "CompleteCancle", ldata);
        }

        #endregion

        /// <summary>
        /// Builds the entries common to every payload. UserType depends on IsLoginIn at call time,
        /// and Application is a fixed text. These two entries always come first, and callers append
        /// their own entries after them.
        /// </summary>
        private List<Tuple<string, string>> GetLudpInfo()
        {
            // A new list is returned on every call, so callers can Add to it without changing what
            // other events send.
            return new List<Tuple<string, string>>() {
                new Tuple<string, string>("UserType", IsLoginIn ? "Login" : "Logout"),
                new Tuple<string, string>("Application", "PC_QUATAVIK")
            };
        }

        /// <summary>
        /// Runs once from Instance. It records the setup time, then either reads each first-use
        /// entry from the local file or creates the file and marks all flags true. Every step sits
        /// inside one try block, so an exception part way through keeps the flags already set, and
        /// later flags stay false.
        /// </summary>
        private void GetQUATAVIKLudpConfig()
        {
            try
            {
                // This "Begin" log line is the only trace of the load apart from the error log in
                // the catch.
                Logger.Instance.Info(this.GetType().Name, "GetQUATAVIKLudpConfig", "Begin");

                // The path uses Environment.CurrentDirectory, the process working directory, not
                // the folder of the running assembly. File.GetCreationTime does not throw for a
                // missing file; it returns the earliest file time, so the trigger Span is then
                // very large.
                DateTimeOffset creationTime = File.GetCreationTime(
                        Path.Combine(Environment.CurrentDirectory, @"GlobalPresenter.exe"));
                // The DateTime is converted to a DateTimeOffset with the local time zone offset.
                AppSetupTime = creationTime;

                // This is the same directory and file name that ContentValue and
                // WriteQUATAVIKLudpConfigToLocal build, so the three methods read and write one
                // file.
                var ludpLocalConfigFilePath = Path.Combine(
                            QUATAVIKLudpConfig.LocalLudpConfigFilePath,
                            QUATAVIKLudpConfig.LocalLudpConfigFileName);

                // An existing file, even an empty one, takes this branch, and each entry is parsed
                // on its own. An empty file therefore gives every flag true, just like the
                // creation branch.
                if (File.Exists(ludpLocalConfigFilePath))
                {
                    // Each block follows one rule: if ContentValue returns text that
                    // DateTimeOffset.TryParse accepts, the flag becomes false and the time is
                    // kept. A missing key returns an empty string, TryParse fails, and the flag
                    // becomes true.
                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "Translator",
                            "Translator_Display_FirstTime"), out var tempTime))
                    {
                        IsTranslatorDisplayFT = false;
                        TranslatorDisplayFT = tempTime;
                    }
                    else
                    {
                        IsTranslatorDisplayFT = true;
                    }

                    // The same rule applies for the Translator start click, using the key
                    // "Translator_TranslationStartClick_FirstTime".
                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "Translator",
                            "Translator_TranslationStartClick_FirstTime"), out var translatorTime))
                    {
                        IsTranslatorTranslationStartClickFT = false;
                        TranslatorTranslationStartClickFT = translatorTime;
                    }
                    else
                    {
                        IsTranslatorTranslationStartClickFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "Subtitle",
                            "Subtitle_Display_FirstTime"), out var subtitleTime))
                    {
                        IsSubtitleDisplayFT = false;
                        SubtitleDisplayFT = subtitleTime;
                    }
                    else
                    {
                        IsSubtitleDisplayFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "Subtitle",
                            "Subtitle_TranslationStartClick_FirstTime"), out var subtitleTranslationStartTime))
                    {
                        IsSubtitleTranslationStartClickFT = false;
                        SubtitleTranslationStartClickFT = subtitleTranslationStartTime;
                    }
                    else
                    {
                        IsSubtitleTranslationStartClickFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceToText",
                            "VoiceToText_Display_FirstTime"), out var voiceToTextTime))
                    {
                        IsVoiceToTextDisplayFT = false;
                        VoiceToTextDisplayFT = voiceToTextTime;
                    }
                    else
                    {
                        IsVoiceToTextDisplayFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceToText",
                            "VoiceToText_VoiceStartClick_FirstTime"), out var voiceToTextVoiceStartTime))
                    {
                        IsVoiceToTextVoiceStartClickFT = false;
                        VoiceToTextVoiceStartClickFT = voiceToTextVoiceStartTime;
                    }
                    else
                    {
                        // This else branch sets true, as every sibling block does. A missing
                        // VoiceToText start key therefore flags that feature as first-time.
                        IsVoiceToTextVoiceStartClickFT = true;
                    }

                    // The VoiceService keys below are the same ones the VoiceService methods
                    // write. So after a first trigger, start click or input click, the next load
                    // sets the matching flag to false.
                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceService",
                            "VoiceService_Trigger_FirstTime"), out var voiceServiceTriggerTime))
                    {
                        IsVoiceServiceTriggerFT = false;
                        VoiceServiceTriggerFT = voiceServiceTriggerTime;
                    }
                    else
                    {
                        IsVoiceServiceTriggerFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceService",
                            "VoiceService_Display_FirstTime"), out var voiceServiceDisplayTime))
                    {
                        IsVoiceServiceDisplayFT = false;
                        VoiceServiceDisplayFT = voiceServiceDisplayTime;
                    }
                    else
                    {
                        IsVoiceServiceDisplayFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceService",
                            "VoiceService_VoiceStartClick_FirstTime"), out var voiceServiceVoiceStartTime))
                    {
                        IsVoiceServiceVoiceStartClickFT = false;
                        VoiceServiceVoiceStartClickFT = voiceServiceVoiceStartTime;
                    }
                    else
                    {
                        IsVoiceServiceVoiceStartClickFT = true;
                    }

                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "VoiceService",
                            "VoiceService_InputTextClick_FirstTime"), out var voiceServiceInputTextStartTime))
                    {
                        IsVoiceServiceInputTextClickFT = false;
                        VoiceServiceInputTextClickFT = voiceServiceInputTextStartTime;
                    }
                    else
                    {
                        IsVoiceServiceInputTextClickFT = true;
                    }

                    // The section is "Setting" and the key is "Setting_Display_FirstTime". Success
                    // clears IsSeetingDisplayFT and fills SettingDisplayFT.
                    if (DateTimeOffset.TryParse(
                        ContentValue(
                            QUATAVIKLudpConfig.LocalLudpConfigFileName,
                            "Setting",
                            "Setting_Display_FirstTime"), out var settingTime))
                    {
                        IsSeetingDisplayFT = false;
                        SettingDisplayFT = settingTime;
                    }
                    else
                    {
                        IsSeetingDisplayFT = true;
                    }
                }
                else
                {
                    // When the file does not exist, an empty file is created and the flags are set
                    // without reading anything. File.Create throws if the directory does not
                    // exist, and the catch below then leaves every flag false.
                    // WriteQUATAVIKLudpConfigToLocal creates the directory, but this method does not.
                    File.Create(ludpLocalConfigFilePath).Close();

                    // Every tracked flag is set in this list, so on a fresh install each
                    // feature's first use is flagged.
                    IsTranslatorDisplayFT = true;
                    // In the creation branch no timestamp is read, so every DateTimeOffset
                    // first-use property keeps its default value.
                    IsTranslatorTranslationStartClickFT = true;
                    IsSubtitleDisplayFT = true;
                    IsSubtitleTranslationStartClickFT = true;
                    IsVoiceToTextDisplayFT = true;
                    IsVoiceToTextVoiceStartClickFT = true;
                    IsVoiceServiceTriggerFT = true;
                    IsVoiceServiceDisplayFT = true;
                    IsVoiceServiceVoiceStartClickFT = true;
                    IsVoiceServiceInputTextClickFT = true;
                    IsSeetingDisplayFT = true;
                }
            }
            catch (Exception ex)
            {
                // All failures end here. The exception is logged and not rethrown, so the Instance
                // getter still completes.
                Logger.Instance.Error(this.GetType().Name, "GetQUATAVIKLudpConfig", "Get QUATAVIK Ludp fail: {0}", ex);
            }
        }

        public void ReadQUATAVIKLudpConfigFromLocal()
        {
        }

        /// <summary>
        /// Public helper that stores one section/key/value entry in the local file, creating the
        /// directory and the file first if needed. Failures are only logged, so callers cannot tell
        /// whether the value was saved.
        /// </summary>
        public void WriteQUATAVIKLudpConfigToLocal(string section, string key, string value)
        {
            try
            {
                Logger.Instance.Info(this.GetType().Name, "WriteQUATAVIKLudpConfigToLocal", "Begin");

                // The path is built the same way as in GetQUATAVIKLudpConfig and ContentValue, so
                // a value written here is the one read at the next load.
                string ludpLocalConfigFile = Path.Combine(QUATAVIKLudpConfig.LocalLudpConfigFilePath, QUATAVIKLudpConfig.LocalLudpConfigFileName);

                // The directory is created here if missing, so a write can succeed in cases where
                // the load's file creation failed.
                if (!Directory.Exists(QUATAVIKLudpConfig.LocalLudpConfigFilePath))
                {
                    Directory.CreateDirectory(QUATAVIKLudpConfig.LocalLudpConfigFilePath);
                }
                // An empty file is created before the profile-string write, so the write always
                // targets an existing file.
                if (!File.Exists(ludpLocalConfigFile))
                {
                    File.Create(ludpLocalConfigFile).Close();
                }

                // The section and key names must match those read in GetQUATAVIKLudpConfig
                // exactly, or the saved time is never loaded back.
                NativeWrapper.WritePrivateProfileString(
                    section,
                    key,
                    value,
                    ludpLocalConfigFile);
            }
            catch
            {
                // This catch drops the exception object, so the log records only that the save
                // failed, not why.
                Logger.Instance.Error(this.GetType().Name, "WriteQUATAVIKLudpConfigToLocal", "Save QUATAVIK Ludp data fail");
            }
        }

        /// <summary>
        /// Reads one value from the profile file under the configured directory. The file name
        /// comes from the caller, while the directory is fixed by QUATAVIKLudpConfig.
        /// </summary>
        private string ContentValue(string localConfigFileName, string Section, string key)
        {
            string path = Path.Combine(QUATAVIKLudpConfig.LocalLudpConfigFilePath, localConfigFileName);
            // The buffer capacity and the size passed to the read are both 1024, which limits the
            // length of a value that can be returned. The stored timestamps are much shorter.
            StringBuilder stringBuilder = new StringBuilder(1024);
            // The default argument is an empty string, so a missing file, section or key yields
            // "", which GetQUATAVIKLudpConfig treats as "not yet used".
            NativeWrapper.GetPrivateProfileString(Section, key, "", stringBuilder, 1024, path);
            return stringBuilder.ToString();
        }
    }
}
