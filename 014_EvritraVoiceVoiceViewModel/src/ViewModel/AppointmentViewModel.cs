/*
 * Backs the meeting reminder popup: it holds the list of upcoming meetings and a title, and
 * answers meeting requests arriving through ViewModelManager.AppointmentEvent. Every request is
 * handled on the UI dispatcher; for Reject, CreateFollowUp, Join and AFOR the handler writes its
 * answer back into the AIMeetingMessageInfo carried in the event args. Show merges new meetings
 * into MeetingInfos and renumbers them, Join picks one by its 1-based number, and closing clears
 * the list. The last joined meeting is kept in _currentJoin, and on close its attendees, organizer
 * and subject move into static fields so later requests can still be answered.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.Native;
using Evritra.Voice.VoiceViewModel.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class AppointmentViewModel : ViewModelBase
    {
        private static string ClassName = typeof(AppointmentViewModel).Name;
        /// <summary>
        /// The meeting chosen by the last join, by command or through a Join request; null after
        /// close. CreateFollowUp answers from it while it is set and from the static copies
        /// otherwise.
        /// </summary>
        private LyncMeetingInfo _currentJoin;

        /// <summary>
        /// Tells the view to show or hide the popup.
        /// </summary>
        public EventHandler<AppointmentViewModelEventArgs> ViewModelEvent;

        #region UIProperty
        /// <summary>
        /// title
        /// </summary>
        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        /// <summary>
        /// meetingInfos
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LyncMeetingInfo> _meetingInfos = new ObservableCollection<LyncMeetingInfo>();

        /// <summary>
        /// The handlers below change the contents of this collection in place, and
        /// ObservableCollection reports each add, remove and replace to bound views.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LyncMeetingInfo> MeetingInfos
        {
            get { return _meetingInfos; }
            set { _meetingInfos = value; }
        }

        /// <summary>
        /// activeTranslator;
        /// </summary>
        private bool _activeTranslator = true;
        /// <summary>
        /// Passed to ViewModelManager.JoinMeeting with the chosen meeting; reset to true each time
        /// a Show brings a meeting list.
        /// </summary>
        public bool ActiveTranslator
        {
            get { return _activeTranslator; }
            set { _activeTranslator = value; OnPropertyChanged("ActiveTranslator"); }
        }
        #endregion

        #region ICommand
        /// <summary>
        /// Join meeting command
        /// </summary>
        private DelegateCommand _joinMeetingCommand;
        public DelegateCommand JoinMeetingCommand
        {
            get { return _joinMeetingCommand; }
            set { _joinMeetingCommand = value; OnPropertyChanged("JoinMeetingCommand"); }
        }

        /// <summary>
        /// Close command
        /// </summary>
        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand
        {
            get { return _closeCommand; }
            set { _closeCommand = value; OnPropertyChanged("CloseCommand"); }
        }
        #endregion

        #region Constructor
        public AppointmentViewModel()
        {
            CloseCommand = new DelegateCommand(OnCloseExecute, CanCloseExecute);
            JoinMeetingCommand = new DelegateCommand(OnJoinMeetingExecute, CanJoinMeetingExecute);
            // Removing before adding keeps this instance's handler from being attached twice;
            // removing a handler that is not attached does nothing.
            ViewModelManager.Instance.AppointmentEvent -= Instance_AppointmentEvent;
            ViewModelManager.Instance.AppointmentEvent += Instance_AppointmentEvent;
        }
        #endregion

        private void TestData()
        {
            MeetingInfos = new ObservableCollection<LyncMeetingInfo>()
            {
                new LyncMeetingInfo()
                {
                    Subject="有个每周的例会需要参加，请假是要罚款的，确定不参加？",
                    Location="西区L3-05",
                    IsLyncMetting=false,
                    No=1
                },
                new LyncMeetingInfo()
                {
                    Subject="要召开产品发布会",
                    Location="东区E6大厅第二排靠右边的小会议室",
                    IsLyncMetting=true,
                    No=2
                },
                new LyncMeetingInfo()
                {
                    Subject="有个合同需要邮寄",
                    Location="西区L3-05",
                    IsLyncMetting=false,
                    No=3
                }
            };
            Title = "您即将有3个会议将要参加，不要错过哦,快点来吧";
        }

        /// <summary>
        /// 查看会议列表是否存在lync会议
        /// </summary>
        /// <returns></returns>
        private bool GetOnlineMeetingFromLyncList()
        {
            // Returns true at the first meeting flagged IsLyncMetting, and false for an empty
            // list. Join uses this to tell a non-Lync pick in a list that has Lync meetings apart
            // from a list with none.
            for (int i = 0; i < MeetingInfos.Count; i++)
            {
                if (MeetingInfos[i].IsLyncMetting)
                {
                    return true;
                }
            }
            return false;
        }

        #region CommandEvent
        /// <summary>
        /// CloseExecute
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseExecute(object obj)
        {
            try
            {
                Title = string.Empty;
                MeetingInfos.Clear();
                // Copies the joined meeting's details into the static fields before _currentJoin
                // is cleared, so CreateFollowUp and AFOR can still report them after the popup
                // closes; when nothing was joined the earlier values stay.
                if (_currentJoin != null)
                {
                    _attendees = _currentJoin.Attendees;
                    _organizer = _currentJoin.Organizer;
                    _subject = _currentJoin.Subject;
                }
                _currentJoin = null;
                // Stops any reminder speech, then asks the view to hide; an exception at any step
                // is logged, and the steps after it do not run.
                ViewModelManager.Instance.TextSpeechStop();
                ViewModelEvent?.Invoke(this, new AppointmentViewModelEventArgs()
                {
                    Type = AppointmentViewModelEventType.Hide
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnCloseExecute", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// Expects obj to be the LyncMeetingInfo of the chosen row. Only attendees and organizer
        /// are saved here; the subject reaches _subject when the popup closes.
        /// </summary>
        private void OnJoinMeetingExecute(object obj)
        {
            _currentJoin = obj as LyncMeetingInfo;
            ViewModelManager.Instance.JoinMeeting(_currentJoin, ActiveTranslator);
            _attendees = _currentJoin.Attendees;
            _organizer = _currentJoin.Organizer;
        }

        private bool CanCloseExecute(object obj)
        {
            return true;
        }

        private bool CanJoinMeetingExecute(object obj)
        {

            return true;
        }
        #endregion

        //会议出错之后，相关会议参会人记录
        private static string _attendees = null;
        /// <summary>
        /// Static, so shared by every instance; they hold the last recorded meeting's details and
        /// stay null until a join or a close has recorded one.
        /// </summary>
        private static string _organizer = null;
        private static string _subject = null;

        #region ViewModelManager event hander
        private void Instance_AppointmentEvent(object sender, AppointmentViewModelEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread and blocks until it finishes, so
            // the raiser sees ReturnVal set once the event call returns; each return inside only
            // leaves the lambda.
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (e.Type)
                {
                    case AppointmentViewModelEventType.Show:
                        // Show is forwarded to the view before Args is checked, so the popup opens
                        // even when Args carries no meeting list.
                        ViewModelEvent?.Invoke(this, new AppointmentViewModelEventArgs()
                        {
                            Type = AppointmentViewModelEventType.Show
                        });
                        LyncMeetingInfos valueInfos = e.Args as LyncMeetingInfos;
                        if (valueInfos == null)
                        {
                            return;
                        }
                        ActiveTranslator = true;
                        foreach (var item in valueInfos.MeetingInfos) //存储并排序
                        {
                            // Merges by MeetingId: an incoming meeting replaces any listed one
                            // with the same id and goes to the end. Example: listed A(1), B(2)
                            // with incoming B'(2), C(3) gives A, B', C. Because of this, at most
                            // one entry per id is kept, which SingleOrDefault relies on.
                            var temp = MeetingInfos.SingleOrDefault(p => p.MeetingId == item.MeetingId);
                            if (temp != null)
                            {
                                MeetingInfos.Remove(temp);
                            }
                            MeetingInfos.Add(item);
                        }
                        // Each item is replaced by a copy with No set to its position plus one,
                        // e.g. A, B', C get 1, 2, 3; assigning through the indexer raises a
                        // Replace change, so bound rows show the new number. Properties not listed
                        // in this initializer are not carried into the copy.
                        for (int i = 0; i < MeetingInfos.Count; i++)
                        {
                            LyncMeetingInfo temp = MeetingInfos[i];
                            MeetingInfos[i] = new LyncMeetingInfo()
                            {
                                Subject = temp.Subject,
                                EndTime = temp.EndTime,
                                IsLyncMetting = temp.IsLyncMetting,
                                Location = temp.Location,
                                MeetingId = temp.MeetingId,
                                No = i + 1,
                                OnlineMeetingUrl = temp.OnlineMeetingUrl,
                                StartTime = temp.StartTime,
                                Organizer = temp.Organizer,
                                Attendees = temp.Attendees
                            };
                        }
                        // A null or blank sender title is replaced by a localized one built from
                        // the current time in 12-hour hh:mm form and the meeting count.
                        if (string.IsNullOrWhiteSpace(valueInfos.Title))
                        {
                            Title = string.Format(StringResources.Skill_AIMeeting_Title, DateTime.Now.ToString("hh:mm"), MeetingInfos.Count);
                        }
                        else
                        {
                            Title = valueInfos.Title;
                        }
                        break;

                    case AppointmentViewModelEventType.Reject:
                        AIMeetingMessageInfo rejectEvent = e.Args as AIMeetingMessageInfo;
                        // If Args is not an AIMeetingMessageInfo, Reject does nothing. An empty
                        // list means no popup is showing, so the request fails; otherwise the
                        // popup is closed and the request succeeds.
                        if (rejectEvent != null)
                        {
                            //谈窗没有，则视为无效语音
                            if (MeetingInfos == null || MeetingInfos.Count == 0)
                            {
                                rejectEvent.ReturnVal = AIMeetingReVal.Failed;
                                return;
                            }
                            //谈窗还在，则关闭视为成功
                            rejectEvent.ReturnVal = AIMeetingReVal.Success;
                            OnCloseExecute(null);
                            return;
                        }
                        break;

                    case AppointmentViewModelEventType.Hide:
                        // OnCloseExecute raises Hide only on ViewModelEvent toward the view, not
                        // on AppointmentEvent, so this does not loop back into the handler.
                        OnCloseExecute(null);
                        break;

                    case AppointmentViewModelEventType.CreateFollowUp:
                        AIMeetingMessageInfo followUpEvent = e.Args as AIMeetingMessageInfo;
                        if (followUpEvent != null)
                        {
                            // While a meeting is joined, the request succeeds with that meeting's
                            // details only if it is a Lync meeting, and fails otherwise.
                            if (_currentJoin != null)
                            {
                                //接过参加语音后，由Lync判断是不是会议进来的，不是则未效指令
                                if (_currentJoin.IsLyncMetting)
                                {
                                    followUpEvent.ReturnVal = AIMeetingReVal.Success;
                                    followUpEvent.GetAttendees = _currentJoin.Attendees;
                                    followUpEvent.GetOrganizer = _currentJoin.Organizer;
                                    followUpEvent.GetSubject = _currentJoin.Subject;
                                    return;
                                }
                                followUpEvent.ReturnVal = AIMeetingReVal.Failed;
                                return;
                            }

                            // With no current meeting, the static copies are returned with Success
                            // even while they are still null.
                            followUpEvent.ReturnVal = AIMeetingReVal.Success;
                            followUpEvent.GetAttendees = _attendees;
                            followUpEvent.GetOrganizer = _organizer;
                            followUpEvent.GetSubject = _subject;
                        }
                        break;
                    case AppointmentViewModelEventType.Join:
                        AIMeetingMessageInfo joinEvent = e?.Args as AIMeetingMessageInfo;
                        if (joinEvent == null)
                        {
                            return;
                        }
                        // SelectFewMeeting is 1-based: with 3 meetings only 1 to 3 pass, and 3
                        // maps to index 2; 0 or 4 fails without touching _currentJoin.
                        if (MeetingInfos.Count < joinEvent.SelectFewMeeting || joinEvent.SelectFewMeeting < 1)
                        {
                            joinEvent.ReturnVal = AIMeetingReVal.Failed;
                            return;
                        }
                        // Success, attendees and organizer are written before the meeting type is
                        // checked, and _currentJoin is set in every case; the code below
                        // overwrites ReturnVal when the pick is not a Lync meeting.
                        joinEvent.ReturnVal = AIMeetingReVal.Success;
                        joinEvent.GetAttendees = MeetingInfos[joinEvent.SelectFewMeeting - 1].Attendees;
                        joinEvent.GetOrganizer = MeetingInfos[joinEvent.SelectFewMeeting - 1].Organizer;
                        _currentJoin = MeetingInfos[(joinEvent.SelectFewMeeting - 1)];
                        if (_currentJoin.IsLyncMetting)
                        {
                            OnJoinMeetingExecute(MeetingInfos[joinEvent.SelectFewMeeting - 1]);
                            return;
                        }
                        // If the picked meeting is not Lync but another listed one is, the answer
                        // is IsAfor instead of Failed; a join only starts on the Lync path above.
                        if (GetOnlineMeetingFromLyncList())
                        {
                            joinEvent.ReturnVal = AIMeetingReVal.IsAfor;
                            return;
                        }
                        joinEvent.ReturnVal = AIMeetingReVal.Failed;
                        break;

                    case AppointmentViewModelEventType.AFOR:
                        // Answers only from the static copies, whether or not a meeting is
                        // currently joined.
                        AIMeetingMessageInfo afor = e?.Args as AIMeetingMessageInfo;
                        if (afor == null)
                        {
                            return;
                        }
                        afor.ReturnVal = AIMeetingReVal.Success;
                        afor.GetAttendees = _attendees;
                        afor.GetOrganizer = _organizer;
                        break;
                    default:
                        break;
                }
            });
        }
        #endregion
    }
}
