/*
 * Holds one entry's source and target text plus display state for binding. Every setter assigns
 * its field and raises PropertyChanged with the property's name, even when the value is unchanged.
 * Only SentenceId, IsNew, IsCompleted, SourceText and TargetText are DataMembers, so DataContract
 * serialization keeps those and drops Id, Index, the highlight flag, the row heights, the time and
 * the offset.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel.Model.Translator
{
    [DataContract]
    public class TranslateItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Empty constructor; initial state comes only from field initializers and later setter
        /// calls.
        /// </summary>
        public TranslateItem()
        {

        }
        private string _sentenceId;
        [DataMember]
        public string SentenceId
        {
            get { return _sentenceId; }
            set
            {
                _sentenceId = value;
                OnPropertyChanged("SentenceId");
            }
        }

        private string _id;

        /// <summary>
        /// Not a DataMember, so it is lost on a serialization round trip, unlike SentenceId.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        private bool _isNew;
        [DataMember]
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                OnPropertyChanged("IsNew");
            }
        }

        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                OnPropertyChanged("Index");
            }
        }

        private bool _isCompleted;
        [DataMember]
        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                _isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }

        private string _sourceText;
        [DataMember]
        public string SourceText
        {
            get { return _sourceText; }
            set
            {
                _sourceText = value;
                OnPropertyChanged("SourceText");
            }
        }

        private string _targetText;
        [DataMember]
        public string TargetText
        {
            get { return _targetText; }
            set
            {
                _targetText = value;
                OnPropertyChanged("TargetText");
            }
        }

        private bool _isHighlight;

        /// <summary>
        /// The notified name is "IsHighLight" with a capital L, matching the property rather than
        /// the field, so bindings must use that spelling.
        /// </summary>
        public bool IsHighLight
        {
            get { return _isHighlight; }
            set
            {
                _isHighlight = value;
                OnPropertyChanged("IsHighLight");
            }
        }

        private int _sourceRowHeightRecord;

        /// <summary>
        /// Plain int with no range check; any value, including negatives, is stored and notified as
        /// is.
        /// </summary>
        public int SourceRowHeightRecord
        {
            get { return _sourceRowHeightRecord; }
            set
            {
                _sourceRowHeightRecord = value;
                OnPropertyChanged("SourceRowHeightRecord");
            }
        }

        private int _targetRowHeightRecord;

        public int TargetRowHeightRecord
        {
            get { return _targetRowHeightRecord; }
            set
            {
                _targetRowHeightRecord = value;
                OnPropertyChanged("TargetRowHeightRecord");
            }
        }

        /// <summary>
        /// Stamped with local time when the object is constructed. Deserialization skips this
        /// initializer and the property is not a DataMember, so a deserialized item has null here.
        /// </summary>
        private DateTime? _currentTime = DateTime.Now;
        public DateTime? CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                OnPropertyChanged("CurrentTime");
            }
        }

        /// <summary>
        /// Starts at zero rather than null for new instances, with the same deserialization caveat
        /// as CurrentTime.
        /// </summary>
        private TimeSpan? _currentOffset = TimeSpan.FromSeconds(0);
        public TimeSpan? CurrentOffset
        {
            get { return _currentOffset; }
            set
            {
                _currentOffset = value;
                OnPropertyChanged("CurrentOffset");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so derived types can raise notifications for their own properties. Handlers
        /// run synchronously on the thread that called the setter.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
