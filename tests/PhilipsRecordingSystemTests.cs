/*
 * Tests the single PhilipsRecordingSystem against the in-memory audio engine, checking both the
 * system's answers and the engine object it shares through SmAudioProvider. Each test gets a fresh
 * temporary folder, a 250 ms microphone file named in SMX_MICROPHONE and freshly pushed input
 * settings; Dispose then closes the aliases and deletes the folder. The system, its engine and the
 * event log are shared by every test, so parallel runs are off, and tests that add handlers or
 * raise authorization levels undo that. The WAV files hold 16 bytes per millisecond, so a 250 ms
 * take is 4000 bytes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SpeechMagic.Interop.SmXAudioLib;
using Velneto.RISr2.DictationControl;
using Velneto.RISr2.Peripherals;
using Velneto.RISr2.r2Common.Login;
using Xunit;

// The recording system is one instance with a static dirty list, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velneto.RISr2.PhilipsRecodingSystem.Tests
{
    /// <summary>
    /// Drives the one recording system as the dictation control does, on WAV files of 8 kHz mono
    /// 16-bit PCM (16 bytes a millisecond); the microphone's take is 250 ms.
    /// </summary>
    public class PhilipsRecordingSystemTests : IDisposable
    {
        private const int Take = 250;
        /// <summary>
        /// The list is static and filled by handlers added once in the static constructor. Adding
        /// them in each test's constructor would stack one more handler per test on the shared
        /// system and log each event several times.
        /// </summary>
        private static readonly List<String> Events = new List<String>();
        private readonly PhilipsRecordingSystem mSystem = PhilipsRecordingSystem.getInstance();
        private readonly ISmAudio mEngine = SmAudioProvider.Instance.SmAudio;
        /// <summary>
        /// Each test instance gets its own randomly named folder, so files from one test can't be
        /// read by the next.
        /// </summary>
        private readonly String mDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        static PhilipsRecordingSystemTests()
        {
            PhilipsRecordingSystem lSystem = PhilipsRecordingSystem.getInstance();
            lSystem.OnOpen += delegate { Events.Add("open"); };
            lSystem.OnStop += delegate { Events.Add("stop"); };
            lSystem.OnPlay += delegate { Events.Add("play"); };
            lSystem.OnRecord += delegate { Events.Add("record"); };
            lSystem.OnClear += delegate { Events.Add("clear"); };
            lSystem.OnSeek += delegate { Events.Add("seek"); };
        }

        public PhilipsRecordingSystemTests()
        {
            // This is set before initialize and before any record, because the engine reads the
            // variable only when it records, taking the whole 250 ms file as one take.
            Environment.SetEnvironmentVariable("SMX_MICROPHONE", MakeWave("microphone.wav", Take));
            mSystem.InputChannelVolume = 50;
            mSystem.InputMasterVolume = 50;
            mSystem.VORLevel = 5;
            mSystem.initialize();
            // The log is cleared after initialize, so events from earlier tests or from this
            // set-up aren't counted.
            Events.Clear();
        }

        public void Dispose()
        {
            // The aliases are closed before the folder is deleted, because close saves the active
            // dictation into its file inside that folder.
            foreach (String lAlias in new[] { "A", "B", "C" })
                mSystem.close(lAlias);
            Directory.Delete(mDir, true);
        }

        private String MakeWave(String aName, int aMilliseconds)
        {
            String lPath = Path.Combine(mDir, aName);
            using (BinaryWriter lWriter = new BinaryWriter(File.Create(lPath)))
            {
                lWriter.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is the file length minus 8: the 44-byte header has 36 bytes after
                // the size field, plus the data. For 1000 ms that is 36 + 16000.
                lWriter.Write(36 + aMilliseconds * 16);
                lWriter.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                lWriter.Write(16);
                lWriter.Write((short)1);
                lWriter.Write((short)1);
                lWriter.Write(8000);
                // The byte rate is 8000 samples a second times 2 bytes a block, which is 16000 a
                // second or 16 a millisecond; the engine computes time from the sample rate and
                // the block align of 2.
                lWriter.Write(16000);
                lWriter.Write((short)2);
                lWriter.Write((short)16);
                lWriter.Write(Encoding.ASCII.GetBytes("data"));
                lWriter.Write(aMilliseconds * 16);
                lWriter.Write(new byte[aMilliseconds * 16]);
            }
            return lPath;
        }

        /// <summary>
        /// Starts a new dictation in aName and records one take into it; returns the file's path.
        /// </summary>
        private String RecordNewDictation(String aName, String aAlias)
        {
            String lPath = Path.Combine(mDir, aName);
            mSystem.openNew(lPath, aAlias);
            mSystem.record(aAlias);
            mSystem.stop(aAlias);
            return lPath;
        }

        private static long WaveMilliseconds(String aPath)
        {
            // The file holds a 44-byte header with a 16-byte fmt chunk, as the engine writes it. A
            // 250 ms take makes a file of 4044 bytes, so (4044 - 44) / 16 gives 250.
            return (new FileInfo(aPath).Length - 44) / 16;
        }

        /// <summary>
        /// Runs aCall and closes each message box it shows; returns how many it showed.
        /// </summary>
        private static int MessageBoxesShownBy(Action aCall)
        {
            int lShown = 0;
            // A Windows Forms timer ticks only through a message loop, such as the modal loop a
            // shown box runs. Each tick, every 100 ms, counts and closes the first of
            // Application.OpenForms, so the call can go on.
            using (System.Windows.Forms.Timer lTimer = new System.Windows.Forms.Timer())
            {
                lTimer.Interval = 100;
                lTimer.Tick += delegate
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        lShown++;
                        Application.OpenForms[0].Close();
                    }
                };
                lTimer.Start();
                aCall();
            }
            return lShown;
        }

        [Fact]
        public void DependencyCheckCreatesTheEngine()
        {
            Assert.Equal(new[] { true }, mSystem.DependencyCheck());
        }

        [Fact]
        public void InitializeWithTheAudioSetUpPushesVORLevelAndWindingSpeed()
        {
            int lWizards = 0;
            EventHandler lWizard = delegate { lWizards++; };
            mSystem.AudioWizardCompleteEvent += lWizard;
            mSystem.VORLevel = 7;
            mSystem.WindingSpeed = 3;
            mEngine.VORLevel = 0;
            mEngine.WindingSpeed = 0;
            // Both input volumes are 50 from the constructor, so initialize takes the path that
            // pushes the stored VOR level and winding speed over the zeros set on the engine, and
            // starts no wizard.
            mSystem.initialize();
            mSystem.AudioWizardCompleteEvent -= lWizard;

            Assert.Equal(7, mEngine.VORLevel);
            Assert.Equal(3, mEngine.WindingSpeed);
            Assert.Equal(0, lWizards);
        }

        [Fact]
        public void InitializeWithAVolumeAtZeroSetsVOR20AndRunsTheWizardOnlyForAUserWithoutAccess()
        {
            int lWizards = 0;
            EventHandler lWizard = delegate { lWizards++; };
            mSystem.AudioWizardCompleteEvent += lWizard;
            try
            {
                // This takes effect only for this call; the next test's constructor sets the value
                // back to 50.
                mSystem.InputMasterVolume = 0;
                mSystem.initialize();
                Assert.Equal(20, mSystem.VORLevel);
                Assert.Equal(20, mEngine.VORLevel);
                // The wizard completes at once, so the count is already 1 when initialize returns.
                Assert.Equal(1, lWizards);

                foreach (String lKey in new[] { "UI.Navigation.MenuItems.Tools.AudioWizard", "UI.PPS.Reporting.AuthorMode" })
                {
                    // With either key at Full, initialize is expected to skip the wizard. Each key
                    // is set back to Hidden before the next so only one is Full at a time, and
                    // later tests see Hidden again.
                    AuthorizationManager.SetAuthLevelCurrentUser(lKey, AuthLevelEnum.Full);
                    mSystem.initialize();
                    AuthorizationManager.SetAuthLevelCurrentUser(lKey, AuthLevelEnum.Hidden);
                }
                Assert.Equal(1, lWizards);
            }
            finally
            {
                mSystem.AudioWizardCompleteEvent -= lWizard;
            }
        }

        [Fact]
        public void PlayerSettingsAreStoredAndPushedToTheEngine()
        {
            mSystem.OutputWaveVolume = 60;
            mSystem.Tone = 4;
            mSystem.PlaybackSpeed = 110;
            mSystem.AcousticFeedback = true;
            mSystem.AutoBackspaceIntreval = 2;
            mSystem.WindingSpeed = 6;
            mSystem.VORLevel = 9;

            Assert.Equal(new object[] { 60, 4, 110, true, 2, 6, 9 }, new object[] { mSystem.OutputWaveVolume, mSystem.Tone,
                mSystem.PlaybackSpeed, mSystem.AcousticFeedback, mSystem.AutoBackspaceIntreval, mSystem.WindingSpeed, mSystem.VORLevel });
            // Every value reaches the engine unchanged except the backspace interval, which goes
            // from 2 seconds to 2000 milliseconds.
            Assert.Equal(new object[] { 60, 4, 110, true, 2000, 6, 9 }, new object[] { mEngine.GlobalWaveVolume, mEngine.GlobalTone,
                mEngine.GlobalPlaybackSpeed, mEngine.AudioFeedback, mEngine.AutoBackspaceInterval, mEngine.WindingSpeed, mEngine.VORLevel });
        }

        [Fact]
        public void OpenLoadsTheWaveStopped()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");

            Assert.Equal(1000, mSystem.getStreamLength("A"));
            Assert.True(mSystem.isStopped());
            Assert.Equal(IRecordingSystem.RecordingState.stopped, mSystem.CurrentRecordingState);
            Assert.Contains("open", Events);
        }

        [Fact]
        public void OpenSavesAndClosesTheFileOpenedBefore()
        {
            String lFirst = RecordNewDictation("first.wav", "A");
            mSystem.open(MakeWave("b.wav", 1000), "B");

            // Opening B is expected to save A first, so A's file holds the 250 ms take even though
            // save was never called.
            Assert.Equal(Take, WaveMilliseconds(lFirst));
            Assert.Equal(1000, mSystem.getStreamLength("B"));
        }

        [Fact]
        public void OpenOfAZeroByteFileLoadsNothing()
        {
            String lEmpty = Path.Combine(mDir, "empty.wav");
            File.WriteAllBytes(lEmpty, new byte[0]);
            // The engine's WAV reader throws on a file with no header, so open must absorb that:
            // the engine stays with nothing loaded (EOF), yet open is still raised.
            mSystem.open(lEmpty, "A");

            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);
            Assert.Contains("open", Events);
        }

        [Fact]
        public void OpenNewStartsAnEmptySoundReadyToRecord()
        {
            mSystem.openNew(Path.Combine(mDir, "new.wav"), "A");

            Assert.Equal(0, mSystem.getStreamLength("A"));
            // A new sound has no format until the first take gives it one, so its length reads 0
            // and the state is stopped, not EOF.
            Assert.Equal(SmXAudioState.smxAudioStopped, mEngine.State);
        }

        [Fact]
        public void RecordInsertsATakeAtTheCursorAndIgnoresASecondRecordBeforeStop()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.seekToPos(400, "A");
            mSystem.record("A");

            // 1000 ms opened, cursor at 400 and a 250 ms take inserted: the length is 1250 and the
            // cursor ends after the take at 650.
            Assert.Equal(1000 + Take, mSystem.getStreamLength("A"));
            Assert.Equal(400 + Take, mSystem.getStreamPosition("A"));
            Assert.Equal(IRecordingSystem.RecordingState.recording, mSystem.CurrentRecordingState);
            Assert.Contains("record", Events);
            Assert.True(mSystem.isDirty("A"));

            // A record call while already recording must not take a second 250 ms, so the length
            // stays 1250.
            mSystem.record("A");
            Assert.Equal(1000 + Take, mSystem.getStreamLength("A"));
        }

        [Fact]
        public void RecordWithNoFileLoadedDoesNothing()
        {
            // Dispose of the previous test closed everything, so no sound is loaded here and the
            // engine reports EOF.
            mSystem.record("A");

            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);
            Assert.DoesNotContain("record", Events);
            Assert.False(mSystem.isDirty("A"));
        }

        [Fact]
        public void RecordAndOverwriteWithNoMicrophoneShowAMessageAndReturn()
        {
            // With the variable removed, the engine throws a COMException on each record. The
            // system is expected to show one box per call and return, which gives 2.
            Environment.SetEnvironmentVariable("SMX_MICROPHONE", null);
            mSystem.openNew(Path.Combine(mDir, "new.wav"), "A");

            Assert.Equal(2, MessageBoxesShownBy(() => { mSystem.record("A"); mSystem.overwrite("A"); }));
            Assert.DoesNotContain("record", Events);
            Assert.False(mSystem.isDirty("A"));
        }

        [Fact]
        public void OverwriteWritesTheTakeOverWhatFollowsTheCursor()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.seekToPos(400, "A");
            mSystem.overwrite("A");

            // The take overwrites 400 to 650 ms, which lies inside the 1000 ms sound, so the
            // length stays 1000 and the cursor moves to 650.
            Assert.Equal(1000, mSystem.getStreamLength("A"));
            Assert.Equal(400 + Take, mSystem.getStreamPosition("A"));
            Assert.Equal(IRecordingSystem.RecordingState.recording, mSystem.CurrentRecordingState);
            Assert.Contains("record", Events);
            Assert.True(mSystem.isDirty("A"));
        }

        [Fact]
        public void StopEndsRecordingAndLetsItStartAgain()
        {
            mSystem.openNew(Path.Combine(mDir, "new.wav"), "A");
            mSystem.record("A");
            mSystem.stop("A");

            Assert.True(mSystem.isStopped());
            Assert.Equal(IRecordingSystem.RecordingState.stopped, mSystem.CurrentRecordingState);
            Assert.Contains("stop", Events);

            mSystem.record("A");
            // After stop, record is accepted again and a second 250 ms take is added at the
            // cursor, giving 500.
            Assert.Equal(2 * Take, mSystem.getStreamLength("A"));
        }

        [Fact]
        public void PlayPlaysTheSound()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.play("A");

            // The engine's play moves the cursor straight to the end without stopping, so the
            // state is still playing here.
            Assert.False(mSystem.isStopped());
            Assert.Equal(IRecordingSystem.RecordingState.playing, mSystem.CurrentRecordingState);
            Assert.Contains("play", Events);
        }

        [Fact]
        public void SeekMovesTheCursorAndWindingGoesToTheEnds()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.seekToPos(300, "A");
            Assert.Equal(300, mSystem.getStreamPosition("A"));
            Assert.Contains("seek", Events);

            mSystem.fastForward("A");
            // The cursor goes to the sound's end, 1000 ms, and rewind takes it back to 0.
            Assert.Equal(1000, mSystem.getStreamPosition("A"));
            mSystem.rewind("A");
            Assert.Equal(0, mSystem.getStreamPosition("A"));
        }

        [Fact]
        public void DeleteCutsTheSpan()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.delete("A", 200, 500);

            // The span from 200 to 500 ms is 300 ms, so 1000 - 300 = 700 ms remain.
            Assert.Equal(700, mSystem.getStreamLength("A"));
            Assert.True(mSystem.isDirty("A"));
        }

        [Fact]
        public void ClearDeletesAllAudioAndClosesTheFileButLeavesTheAliasDirty()
        {
            mSystem.open(MakeWave("a.wav", 1000), "A");
            mSystem.clear("A");

            Assert.Equal(0, mSystem.getStreamLength("A"));
            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);
            // After clear, the file is closed and the length reads 0, but the alias must still
            // count as dirty so the change isn't lost.
            Assert.True(mSystem.isDirty("A"));
            Assert.Equal(IRecordingSystem.RecordingState.stopped, mSystem.CurrentRecordingState);
            Assert.Contains("clear", Events);
        }

        [Fact]
        public void SaveWritesANewFileOrSavesAKeptFileInPlace()
        {
            String lNew = RecordNewDictation("new.wav", "A");
            mSystem.save(lNew, "A");

            Assert.Equal(Take, WaveMilliseconds(lNew));
            Assert.False(mSystem.isDirty("A"));
            // Save is expected to close the sound as well as write it, so the engine reports EOF
            // afterwards.
            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);

            String lKept = MakeWave("kept.wav", 1000);
            mSystem.open(lKept, "B");
            mSystem.delete("B", 0, 400);
            mSystem.save(lKept, "B");
            // Deleting 0 to 400 ms from the kept 1000 ms file and saving in place leaves 600 ms in
            // the file.
            Assert.Equal(600, WaveMilliseconds(lKept));
        }

        [Fact]
        public void SaveOfAnEmptySoundWritesNothing()
        {
            String lNew = Path.Combine(mDir, "new.wav");
            mSystem.openNew(lNew, "A");
            mSystem.save(lNew, "A");

            // A dictation with no audio is expected to produce no file at all.
            Assert.False(File.Exists(lNew));
        }

        [Fact]
        public void CloseSavesTheActiveFileAndForgetsTheAlias()
        {
            String lNew = Path.Combine(mDir, "new.wav");
            mSystem.openNew(lNew, "A");
            mSystem.record("A");
            mSystem.close("A");

            Assert.Equal(Take, WaveMilliseconds(lNew));
            Assert.False(mSystem.isDirty("A"));
            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);

            mSystem.ActivateDictation("A", 1, "");
            // The alias was forgotten by close, so activating it loads nothing.
            Assert.Equal(SmXAudioState.smxAudioEOF, mEngine.State);
        }

        [Fact]
        public void StatusTellsChangesMadeHereOrReportedByTheEngine()
        {
            Assert.True(mSystem.isStopped());
            mSystem.open(MakeWave("a.wav", 1000), "A");
            Assert.False(mSystem.isAudioChanged("A"));

            mSystem.delete("A", 0, 100);
            Assert.True(mSystem.isDirty("A"));
            // B was never opened, yet the answer is true after A's delete, so isAudioChanged
            // follows the loaded sound's modified flag rather than the alias.
            Assert.True(mSystem.isAudioChanged("B"));
        }

        [Fact]
        public void ActivateDictationSavesTheCurrentOneAndReopensTheOtherAtItsCursor()
        {
            RecordNewDictation("first.wav", "A");
            mSystem.seekToPos(100, "A");
            mSystem.open(MakeWave("b.wav", 1000), "B");
            mSystem.seekToPos(400, "B");

            // Opening B saved A with its cursor at 100. Activating A is expected to save B, reopen
            // A's file and restore 100; activating B then restores 400.
            mSystem.ActivateDictation("A", 1, "");
            Assert.Equal(Take, mSystem.getStreamLength("A"));
            Assert.Equal(100, mSystem.getStreamPosition("A"));
            mSystem.ActivateDictation("B", 1, "");
            Assert.Equal(1000, mSystem.getStreamLength("B"));
            Assert.Equal(400, mSystem.getStreamPosition("B"));

            mSystem.seekToPos(700, "B");
            mSystem.ActivateDictation("B", 1, "");
            // Activating the dictation already active, or an alias never opened, must leave B
            // loaded with its cursor at 700.
            mSystem.ActivateDictation("X", 1, "");
            Assert.Equal(700, mSystem.getStreamPosition("B"));
        }

        [Fact]
        public void ActivateDictationStartsANewSoundWhenItsFileDoesNotExistYet()
        {
            mSystem.openNew(Path.Combine(mDir, "c.wav"), "C");
            mSystem.open(MakeWave("b.wav", 1000), "B");
            // C was never saved, so its file doesn't exist; activating C is expected to start a
            // new empty sound instead of opening a file.
            mSystem.ActivateDictation("C", 1, "");

            Assert.Equal(0, mSystem.getStreamLength("C"));
            Assert.Equal(SmXAudioState.smxAudioStopped, mEngine.State);
        }

        [Fact]
        public void WriteRecoveryCopiesTheActiveDictationAndKeepsTheCursor()
        {
            RecordNewDictation("new.wav", "A");
            mSystem.seekToPos(100, "A");
            String lRecovery = Directory.CreateDirectory(Path.Combine(mDir, "recovery")).FullName;

            Assert.True(mSystem.WriteRecovery(lRecovery));
            // The copy is written as data.wav in the given folder and holds the full 250 ms take.
            Assert.Equal(Take, WaveMilliseconds(Path.Combine(lRecovery, "data.wav")));
            Assert.Equal(100, mSystem.getStreamPosition("A"));
        }

        [Fact]
        public void RecordingRaisesVolumeEventsUntilStop()
        {
            mSystem.OutputWaveVolume = 70;
            int lCount = 0;
            int[] lLast = null;
            ManualResetEventSlim lRaised = new ManualResetEventSlim();
            // The handler is raised from another thread, so the count is updated with Interlocked,
            // and the event lets the test wait for the first call.
            IRecordingSystem.SetVolumeEventHandler lHandler = (aSender, aVolume, aVORLevel) =>
            {
                lLast = new[] { aVolume, aVORLevel };
                Interlocked.Increment(ref lCount);
                lRaised.Set();
            };
            mSystem.OnSetVolume += lHandler;
            try
            {
                mSystem.openNew(Path.Combine(mDir, "new.wav"), "A");
                mSystem.record("A");
                Assert.True(lRaised.Wait(2000));
                // The handler receives 70, the OutputWaveVolume set above, and 5, the VOR level
                // set in the constructor.
                Assert.Equal(new[] { 70, 5 }, lLast);

                mSystem.stop("A");
                // The first pause lets a call already under way finish. After that, the count must
                // stay the same for 600 ms, which shows the calls end with stop.
                Thread.Sleep(300);
                int lAfterStop = lCount;
                Thread.Sleep(600);
                Assert.Equal(lAfterStop, lCount);
            }
            finally
            {
                mSystem.OnSetVolume -= lHandler;
            }
        }

        [Fact]
        public void GetRecordingFormatGivesADefaultFormat()
        {
            Assert.NotNull(mSystem.getRecordingFormat("A"));
        }
    }
}
