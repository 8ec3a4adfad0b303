// Stand-in for the audio engine maker's audio setup wizard, which can't be had here: it shows
// no dialog and completes at once.
using System;

namespace SpeechMagic.Interop.SmXAudWizLib
{
    public class SmAudioWizard
    {
        public event EventHandler WizardComplete;

        public void Start()
        {
            if (WizardComplete != null)
                WizardComplete(this, EventArgs.Empty);
        }
    }
}
