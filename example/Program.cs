using System;
using System.IO;
using Velneto.RISr2.PhilipsRecodingSystem;

namespace Velneto.RISr2.Example
{
    /// <summary>
    /// Does the dictation control's part: records a take from the microphone into a new dictation
    /// kept in the WAV file named on the command line, plays it back and saves it.
    /// </summary>
    internal static class Program
    {
        private const String Alias = "dictation";

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe FILE.wav");
                return 2;
            }
            String lFilename = Path.GetFullPath(args[0]);
            // A new dictation goes to a file that does not exist yet.
            File.Delete(lFilename);

            PhilipsRecordingSystem lSystem = PhilipsRecordingSystem.getInstance();
            lSystem.InputChannelVolume = 50;
            lSystem.InputMasterVolume = 50;
            lSystem.VORLevel = 10;
            lSystem.WindingSpeed = 2;
            lSystem.initialize();

            lSystem.openNew(lFilename, Alias);
            lSystem.record(Alias);
            Report(lSystem, "record");
            lSystem.stop(Alias);
            lSystem.play(Alias);
            Report(lSystem, "play");
            lSystem.stop(Alias);
            lSystem.save(lFilename, Alias);
            // An empty dictation is not written.
            Console.WriteLine("save: {0} {1}", lFilename,
                File.Exists(lFilename) ? "holds " + new FileInfo(lFilename).Length + " bytes" : "not written (no audio)");
            return 0;
        }

        private static void Report(PhilipsRecordingSystem aSystem, String aCall)
        {
            Console.WriteLine("{0}: length {1} ms, position {2} ms, isDirty {3}", aCall,
                aSystem.getStreamLength(Alias), aSystem.getStreamPosition(Alias), aSystem.isDirty(Alias));
        }
    }
}
