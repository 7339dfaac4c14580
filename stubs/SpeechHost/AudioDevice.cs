// Stand-in for the audio devices a speech session listens to: the microphone and the PC speaker
// (loopback). A device hears the lines of a text file, one sentence a line, one line every
// SentenceInterval milliseconds. The files are settings: EVRITRA_SPEECH_MIC and
// EVRITRA_SPEECH_SPEAKER in the environment, the interval EVRITRA_SPEECH_INTERVAL_MS (1000).
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Evritra.Voice.SpeechHost
{
    public class AudioDevice
    {
        public static string MicrophoneFile => Environment.GetEnvironmentVariable("EVRITRA_SPEECH_MIC");

        public static string SpeakerFile => Environment.GetEnvironmentVariable("EVRITRA_SPEECH_SPEAKER");

        public static int SentenceInterval =>
            int.TryParse(Environment.GetEnvironmentVariable("EVRITRA_SPEECH_INTERVAL_MS"), out var interval) ? interval : 1000;

        readonly string[] _sentences;
        int _next;

        AudioDevice(string name, string[] sentences)
        {
            Name = name;
            _sentences = sentences;
        }

        public string Name { get; }

        /// <summary>
        /// The level of the last sentence heard, 0 to 100; 0 once the device is silent.
        /// </summary>
        public int Intensity { get; private set; }

        /// <summary>
        /// Opens the microphone, or the speaker when speaker is true; null when that device is
        /// not there (its file is not set or does not exist).
        /// </summary>
        public static AudioDevice Open(bool speaker)
        {
            var file = speaker ? SpeakerFile : MicrophoneFile;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }

            var sentences = File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
            return new AudioDevice(speaker ? "speaker" : "microphone", sentences);
        }

        /// <summary>
        /// Waits one interval and returns the sentence heard in it; null when stop is set first,
        /// or when the device has heard its whole file (silence).
        /// </summary>
        public string Listen(WaitHandle stop)
        {
            if (stop.WaitOne(SentenceInterval) || _next >= _sentences.Length)
            {
                Intensity = 0;
                return null;
            }

            var sentence = _sentences[_next++];
            Intensity = Math.Min(100, 20 + sentence.Length);
            return sentence;
        }
    }
}
