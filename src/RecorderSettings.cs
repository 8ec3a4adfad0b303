namespace Velneto.RISr2.DictationControl
{
    /// <summary>
    /// The player and recorder settings of a recording system, as the dictation control sets them.
    /// </summary>
    public class RecorderSettings
    {
        public int OutputWaveVolume;
        public int Tone;
        public int PlaybackSpeed;
        public bool AcousticFeedback;
        public int AutoBackspaceIntreval;
        public int WindingSpeed;
        public int VORLevel;
        public int InputChannelVolume;
        public int InputMasterVolume;
    }

    /// <summary>
    /// The recording format of a dictation; a new one is the engine's default.
    /// </summary>
    public class RecordingFormat
    {
    }
}
