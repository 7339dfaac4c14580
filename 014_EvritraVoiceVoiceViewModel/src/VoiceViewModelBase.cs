/*
 * Base view model holding shared recognized and response text, a capped scale factor, a service
 * type and a serial number. The text and scale setters raise notifications through the inherited
 * OnPropertyChanged, while the ModelServiceType and SerialNum setters do not.
 */
using System.Runtime.Serialization;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    public class VoiceViewModelBase : ViewModelBase
    {
        /// <summary>
        /// The default accepts any content and returns true; subclasses may override it.
        /// </summary>
        public virtual bool ParseMessage(string content)
        {
            return true;
        }

        private ServiceType _modelServiceType;

        private double _scaleFactor = 1;
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                // Clamped only from above: 1.5 stores 1, but 0.5, 0, negatives and NaN pass
                // through unchanged, since NaN > 1 is false.
                if (value > 1)
                    _scaleFactor = 1;
                else
                    _scaleFactor = value;
                OnPropertyChanged("ScaleFactor");
            }
        }

        private string _recognizeString = "";
        public string RecognizeString
        {
            get { return _recognizeString; }
            set
            {
                _recognizeString = value;
                OnPropertyChanged("RecognizeString");
            }
        }

        private string _responseString = "";
        public string ResponseString
        {
            get { return _responseString; }
            set
            {
                // Strips leading and trailing full-width and ASCII commas, so "，ok," becomes "ok".
                // A null value throws here before anything is stored.
                value = value.Trim(new char[] { '，', ',' });
                _responseString = value;
                OnPropertyChanged("ResponseString");
            }
        }


        /// <summary>
        /// Bindings see no change from this setter because it raises no notification.
        /// </summary>
        public ServiceType ModelServiceType
        {
            get { return _modelServiceType; }
            set { _modelServiceType = value; }
        }

        /// <summary>
        /// A ushort, so it holds values from 0 to 65535.
        /// </summary>
        private ushort _serialNum;

        public ushort SerialNum
        {
            get { return _serialNum; }
            set { _serialNum = value; }
        }
    }
}
