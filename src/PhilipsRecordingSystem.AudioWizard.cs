/*
 * Runs the engine's audio setup wizard and, when it completes, logs that and raises the system's
 * AudioWizardCompleteEvent.
 */
using System;
using SpeechMagic.Interop.SmXAudWizLib;
using Velneto.RISr2.Logging;

namespace Velneto.RISr2.PhilipsRecodingSystem
{
    public partial class PhilipsRecordingSystem
    {
        /// <summary>
        /// Starts the engine's audio setup wizard, created once; AudioWizardCompleteEvent is raised
        /// when it completes.
        /// </summary>
        private void StartAudioWizard()
        {
            // The wizard is created and subscribed only once, so starting it again doesn't add a
            // second handler that would report each completion twice.
            if (_audioWizard == null)
            {
                _audioWizard = new SmAudioWizard();
                _audioWizard.WizardComplete += new EventHandler(AudioWizardComplete);
            }
            _audioWizard.Start();
        }

        private void AudioWizardComplete(Object sender, EventArgs e)
        {
            Logger.Log(101939, "AudioWizard complete");
            if (AudioWizardCompleteEvent != null)
                AudioWizardCompleteEvent(this, EventArgs.Empty);
        }
    }
}
