using SpeechMagic.Interop.SmXAudioLib;

namespace Velneto.RISr2.Peripherals
{
    /// <summary>
    /// Hands out the one audio engine object of the process, created on first use.
    /// </summary>
    public class SmAudioProvider
    {
        private static SmAudioProvider _instance = new SmAudioProvider();
        private ISmAudio _smAudio = null;

        private SmAudioProvider() { }

        public static SmAudioProvider Instance
        {
            get { return _instance; }
        }

        public ISmAudio SmAudio
        {
            get
            {
                if (_smAudio == null)
                    _smAudio = new SmAudioClass();
                return _smAudio;
            }
        }
    }
}
