/*
 * Defines the abstract contract a recording system offers the dictation control. It has operations
 * that address a dictation by an alias string, nine player and recorder settings held in one
 * RecorderSettings object, a recording state, and seven events. The base class raises events and
 * changes state only when a subclass calls the protected Raise methods or SetRecordingState.
 * Setting a property here only stores the value. The virtual settings let a subclass pass a value
 * on as well, while the two input volumes can only be stored.
 */
using System;

namespace Velneto.RISr2.DictationControl
{
    /// <summary>
    /// Base of a recording system that the dictation control drives: the operations it implements,
    /// the player settings kept in _RecorderSettings, the recording state and the events raised to
    /// the control.
    /// </summary>
    public abstract class IRecordingSystem
    {
        public enum RecordingState { stopped, playing, recording }

        /// <summary>
        /// The tests expect OutputWaveVolume and VORLevel as the two numbers, raised over and over
        /// while a recording runs.
        /// </summary>
        public delegate void SetVolumeEventHandler(Object sender, int aVolume, int aVORLevel);

        #region Events

        /// <summary>
        /// The six plain events pass the system as sender and EventArgs.Empty as arguments, so a
        /// subscriber must ask the system itself for lengths, positions or state.
        /// </summary>
        public event EventHandler OnOpen;
        public event EventHandler OnStop;
        public event EventHandler OnPlay;
        public event EventHandler OnRecord;
        public event EventHandler OnClear;
        public event EventHandler OnSeek;
        public event SetVolumeEventHandler OnSetVolume;

        protected void RaiseOnOpenEvent() { RaiseEvent(OnOpen); }
        protected void RaiseOnStopEvent() { RaiseEvent(OnStop); }
        protected void RaiseOnPlayEvent() { RaiseEvent(OnPlay); }
        protected void RaiseOnRecordEvent() { RaiseEvent(OnRecord); }
        protected void RaiseOnClearEvent() { RaiseEvent(OnClear); }
        protected void RaiseOnSeekEvent() { RaiseEvent(OnSeek); }

        protected void RaiseOnSetVolumeEvent(int aVolume, int aVORLevel)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call can't leave the call on null.
            SetVolumeEventHandler lHandler = OnSetVolume;
            if (lHandler != null)
                lHandler(this, aVolume, aVORLevel);
        }

        /// <summary>
        /// The event's delegate comes in as an argument and is read once at the call, which gives
        /// the check the same protection as the local copy above; with no subscribers nothing
        /// happens.
        /// </summary>
        private void RaiseEvent(EventHandler aHandler)
        {
            if (aHandler != null)
                aHandler(this, EventArgs.Empty);
        }

        #endregion

        #region Recording state

        /// <summary>
        /// It starts as stopped and changes only through SetRecordingState, with no link to the
        /// engine's own state.
        /// </summary>
        private RecordingState mRecordingState = RecordingState.stopped;

        public RecordingState CurrentRecordingState
        {
            get { return mRecordingState; }
        }

        protected void SetRecordingState(RecordingState aRecordingState)
        {
            mRecordingState = aRecordingState;
        }

        #endregion

        #region Settings

        /// <summary>
        /// There is one settings object per system. The properties below read and write its fields
        /// directly, so a setter stores any number it is given, with no range check at this level.
        /// </summary>
        protected RecorderSettings _RecorderSettings = new RecorderSettings();

        public virtual int OutputWaveVolume
        {
            get { return _RecorderSettings.OutputWaveVolume; }
            set { _RecorderSettings.OutputWaveVolume = value; }
        }

        public virtual int Tone
        {
            get { return _RecorderSettings.Tone; }
            set { _RecorderSettings.Tone = value; }
        }

        public virtual int PlaybackSpeed
        {
            get { return _RecorderSettings.PlaybackSpeed; }
            set { _RecorderSettings.PlaybackSpeed = value; }
        }

        public virtual bool AcousticFeedback
        {
            get { return _RecorderSettings.AcousticFeedback; }
            set { _RecorderSettings.AcousticFeedback = value; }
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        public virtual int AutoBackspaceIntreval
        {
            // The value is kept in seconds here; the tests expect the engine to receive
            // milliseconds, so 2 arrives there as 2000.
            get { return _RecorderSettings.AutoBackspaceIntreval; }
            set { _RecorderSettings.AutoBackspaceIntreval = value; }
        }

        public virtual int WindingSpeed
        {
            get { return _RecorderSettings.WindingSpeed; }
            set { _RecorderSettings.WindingSpeed = value; }
        }

        public virtual int VORLevel
        {
            get { return _RecorderSettings.VORLevel; }
            set { _RecorderSettings.VORLevel = value; }
        }

        /// <summary>
        /// This setting is not virtual, so a subclass is not told when it changes; the value waits
        /// until initialize reads it, where the tests show a master volume of 0 leading to a VOR
        /// level of 20.
        /// </summary>
        public int InputChannelVolume
        {
            get { return _RecorderSettings.InputChannelVolume; }
            set { _RecorderSettings.InputChannelVolume = value; }
        }

        public int InputMasterVolume
        {
            get { return _RecorderSettings.InputMasterVolume; }
            set { _RecorderSettings.InputMasterVolume = value; }
        }

        #endregion

        #region Operations

        public abstract bool[] DependencyCheck();
        public abstract void initialize();
        /// <summary>
        /// After initialize, each operation names a dictation by its alias. Positions and lengths
        /// are in milliseconds, which is the unit every figure in the tests uses.
        /// </summary>
        public abstract bool isDirty(String aAlias);
        public abstract bool isAudioChanged(String aAlias);
        public abstract bool isStopped();
        public abstract int getStreamLength(String aAlias);
        public abstract int getStreamPosition(String aAlias);
        public abstract RecordingFormat getRecordingFormat(String aAlias);
        public abstract void setRecordingFormat(String aAlias, RecordingFormat aRecordingFormat);
        public abstract void open(String aFilename, String aAlias);
        public abstract void openNew(String aFilename, String aAlias);
        public abstract void close(String aAlias);
        public abstract void save(String aFilename, String aAlias);
        public abstract void play(String aWaveAlias);
        public abstract void clear(String aWaveAlias);
        public abstract void record(String aAlias);
        public abstract void overwrite(String aAlias);
        public abstract void stop(String aAlias);
        public abstract void seekToPos(int aPos, String aAlias);
        public abstract void rewind(String aAlias);
        public abstract void fastForward(String aAlias);
        public abstract void delete(String aAlias, int aStartPosition, int aEndPosition);
        public abstract void ActivateDictation(String aAlias, decimal aStatusKey, String aReportFormat);
        public abstract void DeactivateDictation();
        public abstract void StartInitialTraining();
        public abstract bool WriteRecovery(string recoveryDir);

        #endregion
    }
}
