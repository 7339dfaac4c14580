/*
 * Base class that gives view models property-change notification; OnPropertyChanged raises
 * PropertyChanged with the given name only when there are subscribers.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
