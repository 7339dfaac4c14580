/*
 * Bindable record of one calendar meeting. Only IsSelected raises a change notification, so edits
 * to the other properties are not pushed to a bound view.
 */
using System;
using System.ComponentModel;

namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
    public class AppointmentData : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string MeetingId { get; set; }
        public string Organizer { get; set; }
        public string Attendees { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string ConferenceUrl { get; set; }
        public string Location { get; set; }
        public bool IsReminder { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // PropertyChanged is raised on every assignment, even when the value is unchanged.
                // The null check skips raising it when nothing is subscribed.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(("IsSelected")));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
