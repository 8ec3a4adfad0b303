/*
 * Wraps a single shared SpeechMagic audio object behind the recording-system interface, so that
 * every open, record, play, edit and save call drives that one object. A lazily created singleton
 * keeps a list of opened files keyed by alias and file name, each with a saved cursor position. A
 * static dirty list records which aliases have been changed. Switching or clearing the current
 * file first saves the outgoing audio and stores its position, so ActivateDictation can later
 * reopen it and seek back. initialize must run before the playback and editing methods, because
 * they use the audio object without a null check. A 200 ms timer, running only while recording,
 * reports volume and VOR level.
 */
using System;
using System.Timers;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using Velneto.RISr2.DictationControl;
using Velneto.RISr2.Logging;
using Velneto.RISr2.Peripherals;
using SpeechMagic.Interop.SmXAudioLib;
using SpeechMagic.Interop.SmXAudWizLib;
using Velneto.RISr2.r2Common.Controls;

namespace Velneto.RISr2.PhilipsRecodingSystem
{
    public partial class PhilipsRecordingSystem : IRecordingSystem
    {
        #region Audio File class
        /// <summary>
        /// Bookkeeping for one opened file: the alias callers use, the file path on disk, and the
        /// cursor position to restore when the alias is activated again.
        /// </summary>
        private class AudioFile
        {
            public string _Alias;
            public string _FileName;
            /// <summary>
            /// Written by DeactivateDictation from the audio object's position and read back by
            /// ActivateDictation to seek there; starts at 0.
            /// </summary>
            public int _Position;

            public AudioFile()
            { }

            public AudioFile(string aAlias, string aFilename)
            {
                _Alias = aAlias;
                _FileName = aFilename;
                _Position = 0;
            }

            /// <summary>
            /// Two entries are equal when alias and file name both match, and position is ignored.
            /// ArrayList.Contains relies on this, so reopening the same alias and file does not add
            /// a second entry.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if ((_Alias == ((AudioFile)obj)._Alias)
                        && (_FileName == ((AudioFile)obj)._FileName)
                   )
                    return true;
                else
                    return false;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// The file the audio object currently holds. Assign it through CurrentAudioFile so the
        /// outgoing file is saved first.
        /// </summary>
        private AudioFile mAudioFile;
        /// <summary>
        /// Only created in initialize. It is started by record and overwrite and stopped by stop,
        /// and each 200 ms tick calls SetVolume.
        /// </summary>
        private Timer mVolumeTimer;

        public event EventHandler AudioWizardCompleteEvent;

        #endregion

        #region Singleton pattern

        /// <summary>
        /// Static, so the set of changed aliases is shared by every instance. An alias is added on
        /// record, overwrite, delete and clear, and removed on save and close.
        /// </summary>
        private static ArrayList isDirtyList = new ArrayList();
        private static PhilipsRecordingSystem _instance = null;
        //List of opened audio files and their aliasses, and the position of the cursor in the
        // Philips audio object
        ArrayList mAudioFileList = new ArrayList();

        private PhilipsRecordingSystem(){ }

        /// <summary>
        /// Creates the instance on the first call and hands the same object to every later caller.
        /// </summary>
        public static PhilipsRecordingSystem getInstance()
        {
            if (_instance == null)
                _instance = new PhilipsRecordingSystem();
            return _instance;
        }

        #endregion

        #region Private Variables

        private SmAudioWizard _audioWizard = null;
        private ISmAudio _smAudio = null;

        #endregion

        /// <summary>
        /// Read only in initialize, so it must be set before initialize to decide whether the
        /// volume timer is created.
        /// </summary>
        public bool mVolumeTimerEnabled = true;

        #region properties
        #region obsolete
        /// <summary>
        /// Stores the value in the base settings, then pushes the settings value to the audio
        /// object if one has been obtained. Before initialize, only the stored value changes.
        /// </summary>
        public override int OutputWaveVolume
        {
            set
            {
                base.OutputWaveVolume = value;
                if (_smAudio != null)
                {
                    _smAudio.GlobalWaveVolume = _RecorderSettings.OutputWaveVolume;
                }
            }
        }

        /// <summary>
        /// When a different file (by file name) or null replaces a non-null current file,
        /// DeactivateDictation runs before the field is overwritten, because it reads mAudioFile to
        /// save that file and record its position. Assigning an entry with the same file name skips
        /// the save.
        /// </summary>
        private AudioFile CurrentAudioFile
        {
            set
            {
                if (mAudioFile != null)
                {
                    if (value == null || value._FileName != mAudioFile._FileName)
                    {
                        Logger.Log(101958, string.Format("replace current audio file, current file name: {0} current Alias {1}, new file name: {2} new Alias {3}", mAudioFile._FileName, mAudioFile._Alias, value != null ? value._FileName : "null", value != null ? value._Alias : "null"));
                        DeactivateDictation();
                    }
                }
                mAudioFile = value;
            }
        }
        #endregion
        #region ovarridden properties

        /// <summary>
        /// Each overridden setter below follows one pattern: store the value in the base, then copy
        /// it to the audio object if it exists. initialize re-assigns WindingSpeed this way to push
        /// the stored value once the object is available.
        /// </summary>
        public sealed override int Tone
        {
            get
            {
                return base.Tone;
            }
            set
            {
                base.Tone = value;
                if (_smAudio != null)
                {
                    _smAudio.GlobalTone = Tone;
                }
            }
        }

        public sealed override int PlaybackSpeed
        {
            get
            {
                return base.PlaybackSpeed;
            }
            set
            {
                base.PlaybackSpeed = value;
                if (_smAudio != null)
                {
                    _smAudio.GlobalPlaybackSpeed = PlaybackSpeed;
                }
            }
        }

        public sealed override bool AcousticFeedback
        {
            get
            {
                return base.AcousticFeedback;
            }
            set
            {
                base.AcousticFeedback = value;
                if (_smAudio != null)
                {
                    _smAudio.AudioFeedback = _RecorderSettings.AcousticFeedback;
                }
            }
        }

        public sealed override int AutoBackspaceIntreval
        {
            get
            {
                return base.AutoBackspaceIntreval;
            }
            set
            {
                base.AutoBackspaceIntreval = value;
                if (_smAudio != null)
                {
                    // The stored interval is multiplied by 1000 for the audio object, so a setting
                    // of 3 is sent as 3000.
                    _smAudio.AutoBackspaceInterval = _RecorderSettings.AutoBackspaceIntreval * 1000;
                }
            }
        }

        public sealed override int WindingSpeed
        {
            get
            {
                return base.WindingSpeed;
            }
            set
            {
                base.WindingSpeed = value;
                if (_smAudio != null)
                {
                    _smAudio.WindingSpeed = _RecorderSettings.WindingSpeed;
                }

            }
        }

        public sealed override int VORLevel
        {
            get
            {
                return base.VORLevel;
            }
            set
            {
                base.VORLevel = value;
                if (_smAudio != null)
                {
                    _smAudio.VORLevel = _RecorderSettings.VORLevel;
                }
            }
        }

        #endregion





        #endregion
        #region implementation

        /// <summary>
        /// Attempts to create the SpeechMagic audio COM object. The result is a one-element array,
        /// true if creation succeeded and false if it threw.
        /// </summary>
        public sealed override bool[] DependencyCheck()
        {
            List<bool> returnVal = new List<bool>();

            try
            {
                SmAudio lsmAudio = new SmAudioClass();
                returnVal.Add(true);
            }
            catch
            {
                returnVal.Add(false);
            }

            return returnVal.ToArray();
        }

        /// <summary>
        /// Gets the shared audio object if none is held yet. It then either applies the VOR level
        /// and prepares the volume timer, or falls back to a VOR level of 20 and the audio wizard.
        /// </summary>
        public sealed override void initialize()
        {
            Logger.Log(101939, "Load Start: " + DateTime.Now.TimeOfDay);

            if (_smAudio == null)
            {
                _smAudio = SmAudioProvider.Instance.SmAudio;
                Logger.Log(101939, "smAudio Initialize Done: " + DateTime.Now.TimeOfDay);
            }


            Logger.Log(101939, "VOR Level: " + VORLevel);

            // All three input levels must be usable: both volumes above zero and the VOR level
            // zero or more. For example, an input channel volume of 0 sends control to the else
            // branch.
            if (InputChannelVolume > 0 && VORLevel >= 0 && InputMasterVolume > 0)
            {
                _smAudio.VORLevel = VORLevel;
                if (mVolumeTimerEnabled)
                {
                    if (mVolumeTimer == null)
                    {
                        mVolumeTimer = new Timer(200);
                        mVolumeTimer.Elapsed += new ElapsedEventHandler(SetVolume);
                    }
                }
            }
            else
            {
                try
                {
                    // Goes through the property setter, so the audio object also receives the
                    // level of 20.
                    VORLevel = 20;
                    //Check Admin Tool or Report Config access
                    if (r2Common.Login.AuthorizationManager.GetAuthLevelCurrentUser("UI.Navigation.MenuItems.Tools.AudioWizard") == Velneto.RISr2.r2Common.Login.AuthLevelEnum.Hidden &&
                                r2Common.Login.AuthorizationManager.GetAuthLevelCurrentUser("UI.PPS.Reporting.AuthorMode") == Velneto.RISr2.r2Common.Login.AuthLevelEnum.Hidden)
                    {
                        StartAudioWizard();
                        Logger.Log(101939, "AudioWizard started");                        
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(123554, "Exception occured on AudioWizard start: " + ex.Message);
                }
            }

            // Self-assignment runs the WindingSpeed setter, which copies the stored value to the
            // audio object obtained above.
            WindingSpeed = WindingSpeed;

            Logger.Log(101940, "Load End: " + DateTime.Now.TimeOfDay);
        }

        /// <summary>
        /// True if the alias is in the dirty list or the audio object reports its loaded file as
        /// modified. That second test ignores the alias and reflects whichever file is loaded.
        /// </summary>
        public sealed override bool isDirty(String aAlias)
        {
            if (isDirtyList.Contains(aAlias) || _smAudio.FileModified)
            {
                Logger.Log(101940, "isDirty = true");
                return true;
            }
            else
            {
                Logger.Log(101940, "isDirty = false");
                return false;
            }
        }

        public sealed override bool isAudioChanged(String aAlias)
        {
            return isDirty(aAlias);
        }

        /// <summary>
        /// Both stopped and end-of-file states count as stopped.
        /// </summary>
        public sealed override bool isStopped()
        {
            Logger.Log(101940, "_smAudio.State is " + _smAudio.State.ToString());
            return ((_smAudio.State == SmXAudioState.smxAudioStopped) || (_smAudio.State == SmXAudioState.smxAudioEOF));
        }

        /// <summary>
        /// The alias is ignored. Length and position always come from the single audio object and
        /// its currently loaded file.
        /// </summary>
        public sealed override int getStreamLength(String aAlias)
        {
            return _smAudio.SoundLength;
        }

        public sealed override int getStreamPosition(String aAlias)
        {
            return _smAudio.SoundPosition;
        }

        public sealed override RecordingFormat getRecordingFormat(String aAlias)
        {
            Logger.Log(101944, "Alias: " + aAlias);
            return new RecordingFormat();
        }

        public sealed override void setRecordingFormat(String aAlias, RecordingFormat aRecordingFormat)
        {
        }

        /// <summary>
        /// Makes the file current, which may save the previous file, and registers it once in the
        /// file list. If the audio object is not at end of file, it is stopped and closed before
        /// the new file is loaded. Any failure is logged and rethrown unchanged.
        /// </summary>
        public sealed override void open(String aFilename, String aAlias)
        {
            Logger.Log(101945, "Filename: " + aFilename + "\r\nAlias: " + aAlias);

            CurrentAudioFile = new AudioFile(aAlias, aFilename);

            if (!mAudioFileList.Contains(mAudioFile))
            {
                mAudioFileList.Add(mAudioFile);
                Logger.Log(101945, "adding file" + aFilename + " to mAudioFileList ");
            }

            try
            {
                if (_smAudio.State != SmXAudioState.smxAudioEOF)
                {
                    this.SetRecordingState(IRecordingSystem.RecordingState.stopped);
                    this.RaiseOnStopEvent();
                    Logger.Log(101945, "smAudio state indicates an existing file, RaiseOnStopEvent");

                    _smAudio.CloseFile();
                    Logger.Log(101945, "smAudio state indicates an existing file, Close File");
                }
                //Philips throws a System.IO.IOException when opening a zero byte file, this is to test for that.
                if (File.ReadAllBytes(aFilename).Length != 0)
                {
                    _smAudio.OpenFile(aFilename);
                    Logger.Log(101945, "Open the existing file: " + aFilename);
                }

                this.SetRecordingState(IRecordingSystem.RecordingState.stopped);
                this.RaiseOnOpenEvent();
                Logger.Log(101945,"RaiseOnOpenEvent");
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on Open: " + ex);
                throw;
            }
        }

        /// <summary>
        /// Starts an empty recording in the audio object. The path is not passed to it; it is kept
        /// in the AudioFile entry so a later save can use SaveFileAs to create the file. Unlike
        /// open, it raises no state change or open event.
        /// </summary>
        public sealed override void openNew(String aFilename, String aAlias)
        {
            Logger.Log(101946, "Filename: " + aFilename + "\r\nAlias: " + aAlias);

            CurrentAudioFile = new AudioFile(aAlias, aFilename);

            if (!mAudioFileList.Contains(mAudioFile))
            {
                mAudioFileList.Add(mAudioFile);
                Logger.Log(101946, "adding file" + aFilename + " to mAudioFileList ");
            }

            try
            {
                _smAudio.CloseFile();
                Logger.Log(101946, "smAudio state indicates an existing file, Close File");
                _smAudio.NewFile();
                Logger.Log(101946, "New file: " + aFilename);
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on OpenNew: " + ex);
                throw;
            }
        }

        public sealed override void close(String aAlias)
        {
            Logger.Log(101947, "Alias: " + aAlias);

            // Setting null saves the current audio and its position through DeactivateDictation
            // before anything is closed.
            CurrentAudioFile = null;
            Logger.Log(101947, "set currentAudioFile null, Alias: " + aAlias);

            if (mAudioFileList.Count > 0)
            {
                // Only the first entry with this alias is removed. The loop breaks straight after
                // Remove, because continuing to enumerate a modified ArrayList would throw.
                foreach (AudioFile aAudioFile in mAudioFileList)
                {
                    if (aAudioFile._Alias == aAlias)
                    {
                        mAudioFileList.Remove(aAudioFile);
                        Logger.Log(101947, "remove file from set mAudioFileList, Alias: " + aAlias);
                        break;
                    }
                }
            }

            try
            {
                // Stops any playback or recording and raises the stop event before the file is
                // closed. Any failure here is wrapped in InvalidOperationException.
                stop(aAlias);
                Logger.Log(101947, "stop file, Alias: " + aAlias);


                _smAudio.CloseFile();
                Logger.Log(101947,"close file, Alias: " + aAlias);

                isDirtyList.Remove(aAlias);
                Logger.Log(101947, "remove file from isDirtyList, Alias: " + aAlias);
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on Close: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Writes the audio to the file, clears the alias's dirty mark, then closes. An exception
        /// from close is already an InvalidOperationException and gets wrapped in a second one
        /// here.
        /// </summary>
        public sealed override void save(String aFilename, String aAlias)
        {
            Logger.Log(101948, "FileName: " + aFilename + "\r\nAlias: " + aAlias);

            try
            {
                SaveAudioFile(aFilename);
                Logger.Log(101948, "File saved, Alias: " + aAlias);

                isDirtyList.Remove(aAlias);
                Logger.Log(101948, "remove file from isDirtyList, Alias: " + aAlias);

                close(aAlias);
                Logger.Log(101948, "close file, Alias: " + aAlias);

            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on save: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }
        /// <summary>
        /// Tests whether the audio file is empty, if not it is saved
        /// </summary>
        /// <param name="aFilename"></param>
        private void SaveAudioFile(String aFilename)
        {
            // Nothing is written when there is no audio, so a new, never-recorded file is not
            // created on disk. An existing file is saved in place; otherwise it is created at the
            // given path.
            if (_smAudio.SoundLength > 0)
            {
                if(File.Exists(aFilename))
                    _smAudio.SaveFile();
                else
                    _smAudio.SaveFileAs(aFilename);
            }
            
        }

        /// <summary>
        /// Starts playback from the audio object's current position. State and play event follow
        /// only if Play did not throw.
        /// </summary>
        public sealed override void play(String aWaveAlias)
        {
            Logger.Log(101949, "WaveAlias: " + aWaveAlias);

            try
            {
                _smAudio.Play();
                Logger.Log(101949, "_smAudio.Play WaveAlias: " + aWaveAlias);

                this.SetRecordingState(IRecordingSystem.RecordingState.playing);
                this.RaiseOnPlayEvent();
                Logger.Log(101949, "RaiseOnPlayEvent WaveAlias: " + aWaveAlias);
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on play: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Deletes the whole recording from 0 to its length and closes the file, then marks the
        /// alias dirty so the empty result counts as a change. The length logged after the delete
        /// is read after the audio was removed.
        /// </summary>
        public sealed override void clear(String aWaveAlias)
        {
            Logger.Log(101939, "clear method, WaveAlias: " + aWaveAlias);

            try
            {
                String lFilename = mAudioFile._FileName;
                Logger.Log(101939, "file name: " + lFilename);

                _smAudio.DeleteFromTo(0, _smAudio.SoundLength);
                Logger.Log(101939, "DeleteFromTo 0," + _smAudio.SoundLength);
                _smAudio.CloseFile();
                Logger.Log(101939, "Close File");
                if (!isDirtyList.Contains(aWaveAlias))
                {
                    isDirtyList.Add(aWaveAlias);
                    Logger.Log(101939, "adding file to isDirtyList");
                }
                this.SetRecordingState(IRecordingSystem.RecordingState.stopped);
                this.RaiseOnClearEvent();
                Logger.Log(101939, "RaiseOnClearEvent");
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on clear: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Set when recording starts and reset only in stop, and only when the audio object is not
        /// at end of file. While it is set, record returns at once.
        /// </summary>
        bool IsRecording = false;
        /// <summary>
        /// Records in insert mode at the current position. When the audio object is at end of file,
        /// nothing happens at all: no recording, no event and no dirty mark.
        /// </summary>
        public override void record(String aAlias)
        {
            Logger.Log(101950, "Alias: " + aAlias);

            if(IsRecording) return;

            if (_smAudio.State != SmXAudioState.smxAudioEOF)
            {
                Logger.Log(101950, "indication for existing file found");

                // Playback or winding is stopped first, so Record starts from a stopped object.
                if (_smAudio.State != SmXAudioState.smxAudioStopped)
                {
                    _smAudio.Stop();
                    Logger.Log(101950, "_smAudio.Stop");
                }

                _smAudio.RecordMode = SmXRecordMode.smxInsert;
                Logger.Log(101950, "_smAudio.RecordMode = SmXRecordMode.smxInsert");

                try
                {
                    _smAudio.Record();
                    IsRecording = true;
                    Logger.Log(101950," _smAudio.Record");

                    if (mVolumeTimer != null)
                        mVolumeTimer.Start();

                    this.SetRecordingState(IRecordingSystem.RecordingState.recording);
                    this.RaiseOnRecordEvent();
                    Logger.Log(101950,"RaiseOnRecordEvent");

                    if (!isDirtyList.Contains(aAlias))
                    {
                        isDirtyList.Add(aAlias);
                        Logger.Log(101950,"file added to isDirtyList, aAlias: " + aAlias);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(123554, "Exception occured on record: " + ex);

                    // For this one error code, a message asks the user to check the microphone and
                    // the call returns quietly. Any other failure is wrapped and thrown.
                    if (ex.Message.Contains("0x80040DEE"))
                    {
                        MessageBoxCS.Show("Please check that the microphone is connected.");
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("Invalid Operation", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Like record but in overwrite mode. It has neither the IsRecording guard nor the
        /// end-of-file check, so it always tries to record.
        /// </summary>
        public sealed override void overwrite(String aAlias)
        {
            Logger.Log(101951, "Alias: " + aAlias);
            if (_smAudio.State != SmXAudioState.smxAudioStopped)
            {
                _smAudio.Stop();
                Logger.Log(101951, "File state is not stop, call  _smAudio.Stop. Alias: " + aAlias);
            }

                _smAudio.RecordMode = SmXRecordMode.smxOverwrite;
                Logger.Log(101951, " _smAudio.RecordMode = SmXRecordMode.smxOverwrite");

            try
            {
                _smAudio.Record();
                IsRecording = true;
                Logger.Log(101951, "_smAudio.Record");

                if (mVolumeTimer != null)
                    mVolumeTimer.Start();

                this.SetRecordingState(IRecordingSystem.RecordingState.recording);
                this.RaiseOnRecordEvent();
                Logger.Log(101951, "RaiseOnRecordEvent");


                if (!isDirtyList.Contains(aAlias))
                {
                    isDirtyList.Add(aAlias);
                    Logger.Log(101951, "file added to isDirtyList, aAlias: " + aAlias);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on overwrite: " + ex);

                if (ex.Message.Contains("0x80040DEE"))
                {
                    MessageBoxCS.Show("Please check that the microphone is connected.");
                    return;
                }
                else
                {
                    throw new InvalidOperationException("Invalid Operation", ex);
                }
            }
        }


        /// <summary>
        /// Stops the volume timer first so no volume events follow the stop. The stop event is
        /// raised even when the audio object was at end of file and was not told to stop.
        /// </summary>
        public sealed override void stop(String aAlias)
        {
            Logger.Log(101952, "Alias: " + aAlias);

            try
            {
                if (mVolumeTimer != null)
                {
                    Logger.Log(101952, "mVolumeTimer != null. Alias: " + aAlias);
                    mVolumeTimer.Stop();
                    Logger.Log(101952, "Stop called. Alias: " + aAlias);
                }

                if (_smAudio.State != SmXAudioState.smxAudioEOF)
                {
                    Logger.Log(101952, "indication for existing file found. Alias: " + aAlias);

                    _smAudio.Stop();
                    IsRecording = false;
                    Logger.Log(101952, "Stop. Alias: " + aAlias);
                }

                this.SetRecordingState(IRecordingSystem.RecordingState.stopped);
                this.RaiseOnStopEvent();
                Logger.Log(101952, "RaiseOnStopEvent. Alias: " + aAlias);

            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on stop: " + ex);

                if (ex.Message.Contains("0x80040DEE"))
                {
                    MessageBoxCS.Show("Please check that the microphone is connected.");
                    return;
                }
                else
                {
                    throw new InvalidOperationException("Invalid Operation", ex);
                }
            }
        }

        /// <summary>
        /// Sets the cursor directly. It has no try block, so an error from the audio object reaches
        /// the caller unwrapped.
        /// </summary>
        public sealed override void seekToPos(int aPos, String aAlias)
        {
            Logger.Log(101953, "Position: " + aPos + "\r\nAlias: " + aAlias);

            _smAudio.SoundPosition = aPos;
            this.RaiseOnSeekEvent();
        }

        /// <summary>
        /// Only asks the audio object to wind. Unlike play and stop, no recording state or event is
        /// set here or in fastForward.
        /// </summary>
        public sealed override void rewind(String aAlias)
        {
            Logger.Log(101954, "Alias: " + aAlias);
            try
            {
                _smAudio.FastRewind();
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on rewind: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        public override void fastForward(String aAlias)
        {
            Logger.Log(101955, "Alias: " + aAlias);

            try
            {
                _smAudio.FastForward();
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on fastForward: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Passes the range straight to the audio object, then marks the alias dirty. For example,
        /// start 1000 and end 3000 removes that span.
        /// </summary>
        public sealed override void delete(String aAlias, int aStartPosition, int aEndPosition)
        {
            String ltext = "Alias: " + aAlias + "StartPosition: " + aStartPosition + "EndPosition: " + aEndPosition;
            Logger.Log(101956, ltext);

            try
            {
                _smAudio.DeleteFromTo(aStartPosition, aEndPosition);
                Logger.Log(101956, "DeleteFromTo(" + aStartPosition + "," + aEndPosition);
                if (!isDirtyList.Contains(aAlias))
                {
                    isDirtyList.Add(aAlias);
                    Logger.Log(101956, "file added to isDirtyList Alias: " + aAlias);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(123554, "Exception occured on delete: " + ex);
                throw new InvalidOperationException("Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Does nothing if the alias is already current or is not in the file list. Otherwise the
        /// matching entry becomes current, which saves the previous file, and is reopened from disk
        /// or started new.
        /// </summary>
        public sealed override void ActivateDictation(String aAlias, decimal aStatusKey, String aReportFormat)
        {
            Logger.Log(101957, "Alias: " + aAlias);

            if (mAudioFile == null || mAudioFile._Alias != aAlias)
            {
                if (mAudioFileList.Count > 0)
                {
                    foreach (AudioFile aAudioFile in mAudioFileList)
                    {
                        if (aAudioFile._Alias == aAlias)
                        {
                            CurrentAudioFile = aAudioFile;
                            Logger.Log(101957, "set CurrentAudioFile. Alias: " + aAlias);

                            String FileName = mAudioFile._FileName;
                            if (System.IO.File.Exists(FileName))
                            {
                                Logger.Log(101957, "Audio file exists. FileName: " + FileName);

                                // open replaces mAudioFile with a fresh entry whose position is 0.
                                // The seek therefore uses aAudioFile, the list entry holding the
                                // saved position. open finds that entry equal and does not add to
                                // the list, so the enumeration is not disturbed before the break.
                                open(mAudioFile._FileName, mAudioFile._Alias);
                                Logger.Log(101957, "open Audio file. FileName: " + FileName);

                                seekToPos(aAudioFile._Position, mAudioFile._Alias);
                                Logger.Log(101957, "seekToPos. FileName: " + FileName);
                            }
                            else
                            {
                                openNew(mAudioFile._FileName, mAudioFile._Alias);
                                Logger.Log(101957, "openNew Audio file. FileName: " + FileName);
                            }
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Saves the current file only when it has audio and a non-empty path, then stores the
        /// cursor in the list entry with the same alias. If the file is empty, its position is not
        /// recorded.
        /// </summary>
        public sealed override void DeactivateDictation()
        {
            Logger.Log(101958);
            // only save if there is audio in the current file
            if (mAudioFile != null && getStreamLength(mAudioFile._Alias) > 0 && mAudioFile._FileName != "")
            {
                Logger.Log(101958, "Saving audio file:" + mAudioFile._FileName);
                if (System.IO.File.Exists(mAudioFile._FileName))
                {
                    _smAudio.SaveFile();
                    Logger.Log(101958, "Saved audio file:" + mAudioFile._FileName);
                }
                else
                {
                    _smAudio.SaveFileAs(mAudioFile._FileName);
                    Logger.Log(101958, "Saved audio file as:" + mAudioFile._FileName);
                }

                foreach (AudioFile aAudioFile in mAudioFileList)
                {
                    if (aAudioFile._Alias == mAudioFile._Alias)
                    {
                        aAudioFile._Position = _smAudio.SoundPosition;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each timer tick and reports the audio object's global wave volume and VOR level
        /// through the volume event.
        /// </summary>
        private void SetVolume(Object sender, System.EventArgs e)
        {
            Logger.Log(101959);
            RaiseOnSetVolumeEvent(_smAudio.GlobalWaveVolume, _smAudio.VORLevel);

        }

        public sealed override void StartInitialTraining()
        {
        }

        /// <summary>
        /// Saves the current audio to its own path, then copies that file to data.wav in the
        /// recovery folder, replacing any earlier copy. Returns true even when nothing was written.
        /// </summary>
        public override bool WriteRecovery(string recoveryDir)
        {
            Logger.Log(123555, "PhilipsRecordingSystem.WriteRecovery(string recoveryDir) entered");
            if (mAudioFile != null &&
                    getStreamLength(mAudioFile._Alias) > 0)
            {
                String lFilename = Path.Combine(recoveryDir, "data.wav");
                // The position is read before saving and written back afterwards, so the cursor
                // ends where it was before the save.
                int pos = _smAudio.SoundPosition;
                SaveAudioFile(mAudioFile._FileName);
                if (System.IO.File.Exists(mAudioFile._FileName))
                    File.Copy(mAudioFile._FileName, lFilename, true);
                _smAudio.SoundPosition = pos;
            }
            Logger.Log(123555, "PhilipsRecordingSystem.WriteRecovery(string recoveryDir) entered");
            return true;
        }

        #endregion
    }
}
