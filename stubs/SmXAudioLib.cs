// Stand-in for the audio engine's COM interop: neither the engine nor its sound devices can be
// had here. It keeps one PCM sound in memory, read from and written to WAV files. The microphone
// is the WAV file named by the environment variable SMX_MICROPHONE, taken whole as one take; the
// speaker plays nothing and leaves the position at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SpeechMagic.Interop.SmXAudioLib
{
    public enum SmXAudioState { smxAudioStopped, smxAudioPlaying, smxAudioRecording, smxAudioEOF }

    public enum SmXRecordMode { smxInsert, smxOverwrite }

    public interface ISmAudio
    {
        int GlobalWaveVolume { get; set; }
        int GlobalTone { get; set; }
        int GlobalPlaybackSpeed { get; set; }
        bool AudioFeedback { get; set; }
        int AutoBackspaceInterval { get; set; }
        int WindingSpeed { get; set; }
        int VORLevel { get; set; }
        SmXRecordMode RecordMode { get; set; }
        SmXAudioState State { get; }
        bool FileModified { get; }
        int SoundLength { get; }
        int SoundPosition { get; set; }
        void OpenFile(string aFileName);
        void NewFile();
        void CloseFile();
        void SaveFile();
        void SaveFileAs(string aFileName);
        void Record();
        void Play();
        void Stop();
        void FastForward();
        void FastRewind();
        void DeleteFromTo(int aFrom, int aTo);
    }

    public interface SmAudio : ISmAudio
    {
    }

    public class SmAudioClass : SmAudio
    {
        private byte[] mFormat;          // the sound's WAV "fmt " chunk, null until known
        private List<byte> mSamples;     // null while no sound is loaded
        private int mPosition;           // in bytes
        private string mFileName;
        private SmXAudioState mState;

        public int GlobalWaveVolume { get; set; }
        public int GlobalTone { get; set; }
        public int GlobalPlaybackSpeed { get; set; }
        public bool AudioFeedback { get; set; }
        public int AutoBackspaceInterval { get; set; }
        public int WindingSpeed { get; set; }
        public int VORLevel { get; set; }
        public SmXRecordMode RecordMode { get; set; }
        public bool FileModified { get; private set; }

        public SmXAudioState State
        {
            get { return mSamples == null ? SmXAudioState.smxAudioEOF : mState; }
        }

        public int SoundLength
        {
            get { return ToMilliseconds(ByteCount); }
        }

        public int SoundPosition
        {
            get { return ToMilliseconds(mPosition); }
            set { mPosition = ToBytes(value); }
        }

        public void OpenFile(string aFileName)
        {
            byte[] lSamples;
            mFormat = ReadWave(aFileName, out lSamples);
            Load(lSamples, aFileName);
        }

        public void NewFile()
        {
            mFormat = null;
            Load(new byte[0], null);
        }

        public void CloseFile()
        {
            mSamples = null;
            mFileName = null;
            mPosition = 0;
            FileModified = false;
        }

        public void SaveFile()
        {
            if (mFileName == null)
                throw new InvalidOperationException("The sound has no file yet: use SaveFileAs.");
            SaveFileAs(mFileName);
        }

        public void SaveFileAs(string aFileName)
        {
            using (BinaryWriter lWriter = new BinaryWriter(File.Create(aFileName)))
            {
                lWriter.Write(Encoding.ASCII.GetBytes("RIFF"));
                lWriter.Write(20 + mFormat.Length + mSamples.Count);
                lWriter.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                lWriter.Write(mFormat.Length);
                lWriter.Write(mFormat);
                lWriter.Write(Encoding.ASCII.GetBytes("data"));
                lWriter.Write(mSamples.Count);
                lWriter.Write(mSamples.ToArray());
            }
            mFileName = aFileName;
            FileModified = false;
        }

        /// <summary>
        /// Takes the microphone's samples at the position, inserted or written over what follows.
        /// </summary>
        public void Record()
        {
            string lMicrophone = Environment.GetEnvironmentVariable("SMX_MICROPHONE");
            if (lMicrophone == null || !File.Exists(lMicrophone))
                throw new COMException("No microphone is connected (0x80040DEE).", unchecked((int)0x80040DEE));
            if (mSamples == null)
                throw new InvalidOperationException("No sound is loaded.");

            byte[] lTake;
            byte[] lFormat = ReadWave(lMicrophone, out lTake);
            if (mFormat == null)
                mFormat = lFormat;
            if (BitConverter.ToString(mFormat, 0, 16) != BitConverter.ToString(lFormat, 0, 16))
                throw new InvalidOperationException("The microphone's format is not the sound's.");

            if (RecordMode == SmXRecordMode.smxOverwrite)
                mSamples.RemoveRange(mPosition, Math.Min(lTake.Length, mSamples.Count - mPosition));
            mSamples.InsertRange(mPosition, lTake);
            mPosition += lTake.Length;
            mState = SmXAudioState.smxAudioRecording;
            FileModified = true;
        }

        public void Play()
        {
            mPosition = ByteCount;
            mState = SmXAudioState.smxAudioPlaying;
        }

        public void Stop()
        {
            mState = SmXAudioState.smxAudioStopped;
        }

        public void FastForward()
        {
            mPosition = ByteCount;
        }

        public void FastRewind()
        {
            mPosition = 0;
        }

        public void DeleteFromTo(int aFrom, int aTo)
        {
            int lFrom = ToBytes(aFrom);
            int lCount = ToBytes(aTo) - lFrom;
            if (lCount > 0)
            {
                mSamples.RemoveRange(lFrom, lCount);
                if (mPosition > lFrom)
                    mPosition = Math.Max(lFrom, mPosition - lCount);
                FileModified = true;
            }
        }

        private void Load(byte[] aSamples, string aFileName)
        {
            mSamples = new List<byte>(aSamples);
            mFileName = aFileName;
            mPosition = 0;
            mState = SmXAudioState.smxAudioStopped;
            FileModified = false;
        }

        private int ByteCount
        {
            get { return mSamples == null ? 0 : mSamples.Count; }
        }

        private int SampleRate
        {
            get { return BitConverter.ToInt32(mFormat, 4); }
        }

        private int BlockAlign
        {
            get { return BitConverter.ToInt16(mFormat, 12); }
        }

        private int ToMilliseconds(int aBytes)
        {
            return mFormat == null ? 0 : (int)((long)aBytes / BlockAlign * 1000 / SampleRate);
        }

        /// <summary>
        /// The byte offset of the first whole sample at or after aMilliseconds, kept within the sound.
        /// </summary>
        private int ToBytes(int aMilliseconds)
        {
            if (mFormat == null)
                return 0;
            long lBytes = ((long)Math.Max(aMilliseconds, 0) * SampleRate + 999) / 1000 * BlockAlign;
            return (int)Math.Min(lBytes, ByteCount);
        }

        /// <summary>
        /// Reads a PCM WAV file: returns its "fmt " chunk and hands out its samples.
        /// </summary>
        private static byte[] ReadWave(string aFileName, out byte[] aSamples)
        {
            byte[] lFormat = null;
            aSamples = null;
            using (BinaryReader lReader = new BinaryReader(File.OpenRead(aFileName)))
            {
                string lHeader = Encoding.ASCII.GetString(lReader.ReadBytes(12));
                Stream lStream = lReader.BaseStream;
                while (lHeader.StartsWith("RIFF") && lHeader.EndsWith("WAVE") && lStream.Position + 8 <= lStream.Length)
                {
                    string lChunkId = Encoding.ASCII.GetString(lReader.ReadBytes(4));
                    byte[] lChunk = lReader.ReadBytes(lReader.ReadInt32());
                    lStream.Position += lChunk.Length % 2;
                    if (lChunkId == "fmt ")
                        lFormat = lChunk;
                    else if (lChunkId == "data")
                        aSamples = lChunk;
                }
            }
            if (lFormat == null || lFormat.Length < 16 || aSamples == null || BitConverter.ToInt16(lFormat, 0) != 1)
                throw new InvalidDataException(aFileName + " is not a PCM WAV file.");
            return lFormat;
        }
    }
}
