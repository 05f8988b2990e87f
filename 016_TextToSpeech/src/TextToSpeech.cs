using System;
using System.Linq;
using System.Speech.Synthesis;
using System.ComponentModel;
using System.Collections.Generic;

namespace TextToSpeech
{
    public class TextToSpeech : INotifyPropertyChanged, IDisposable
    {
        private SpeechSynthesizer speechSynthesizer = new SpeechSynthesizer();
        private VoiceInfo m_vVoice;
        private bool m_bIsReading;
        private int m_iSpeed = 1;
        private int m_iVolume = 100;
        private string m_sVoices;
        private IReadOnlyCollection<InstalledVoice> m_IntalledVoices;
        /// <summary>
        /// Set or retrieve the volume of the speech
        /// </summary>
        public int Volume
        {
            get
            {
                return m_iVolume;
            }
            set
            {
                if (ValidateVolumeChange(m_iVolume, value))
                {
                    m_iVolume = value;
                    this.NotifyPropertyChanged("Volume");
                    speechSynthesizer.Volume = m_iVolume;
                }
            }
        }

        /// <summary>
        /// A request equal to the current value is rejected, so setting the same volume raises no
        /// PropertyChanged. Values outside 0 to 100 are ignored rather than clamped.
        /// </summary>
        protected virtual bool ValidateVolumeChange(int refOldValue, int refRequestedValue)
        {
            return (
                refOldValue != refRequestedValue &&
                refRequestedValue >= 0 &&
                refRequestedValue <= 100);
        }

        /// <summary>
        /// Sets or gets the speed of the speech
        /// </summary>
        public int Speed
        {
            get
            {
                return m_iSpeed;
            }
            set
            {
                if (ValidateSpeedChange(m_iSpeed, value))
                {
                    m_iSpeed = value;
                    this.NotifyPropertyChanged("Speed");
                    speechSynthesizer.Rate = m_iSpeed;
                }
            }
        }

        /// <summary>
        /// Same rule as for volume, but with the synthesizer's rate range of -10 to 10. For
        /// example, 11 is ignored and Speed stays at its previous value.
        /// </summary>
        protected virtual bool ValidateSpeedChange(int refOldValue, int refRequestedValue)
        {
            return (
                refOldValue != refRequestedValue &&
                refRequestedValue >= -10 &&
                refRequestedValue <= 10);
        }

        /// <summary>
        /// Sets or gets the voices this class will use to read the text.
        /// </summary>
        public string Voice
        {
            get
            {
                // This stays null until a request succeeds in switching the voice.
                return m_sVoices;
            }
            set
            {
                // A changed string is not enough on its own. SelectVoice may still leave Voice
                // unchanged when nothing matches or the switch fails.
                if (m_sVoices != value)
                {
                    SelectVoice(value);
                }
            }
        }

        /// <summary>
        /// Gets an array of installed voices in the system
        /// </summary>
        public InstalledVoiceInfo[] InstalledVoices
        {
            get
            {
                // The list is captured once in the constructor. Voices installed afterwards do not
                // appear, and each call builds a new array.
                InstalledVoiceInfo[] installedVoices = new InstalledVoiceInfo[m_IntalledVoices.Count];
                int current = 0;
                foreach (InstalledVoice voice in m_IntalledVoices)
                {
                    installedVoices[current] = new InstalledVoiceInfo(voice.VoiceInfo);
                    ++current;
                }
                return installedVoices;
            }
        }

        /// <summary>
        /// Checks if the speech synthesizer is working.
        /// </summary>
        public bool IsReading
        {
            get
            {
                return m_bIsReading;
            }
            set
            {
                if (m_bIsReading != value)
                {
                    m_bIsReading = value;
                    this.NotifyPropertyChanged("IsReading");
                }
            }
        }

        /// <summary>
        /// Constructs the class, setting the audio to the default system device and storing the available voices.
        /// </summary>
        public TextToSpeech()
        {
            speechSynthesizer.SetOutputToDefaultAudioDevice();
            // This snapshot is what both InstalledVoices and GetVoiceByName search.
            this.m_IntalledVoices = speechSynthesizer.GetInstalledVoices();
            // The starting voice is kept so that a request resolving to it is treated as no
            // change.
            this.m_vVoice = speechSynthesizer.Voice;

            //Setting the events used to tell us when he started and completed speaking.
            speechSynthesizer.SpeakStarted += speechSynthesizer_SpeakStarted;
            speechSynthesizer.SpeakCompleted += speechSynthesizer_SpeakCompleted;
            speechSynthesizer.StateChanged += speechSynthesizer_StateChanged;
        }

        /// <summary>
        /// Disposes the reading object.
        /// </summary>
        public void Dispose()
        {
            // Queued speech is cancelled before the handlers are detached and the synthesizer is
            // disposed.
            speechSynthesizer.SpeakAsyncCancelAll();
            speechSynthesizer.SpeakStarted -= speechSynthesizer_SpeakStarted;
            speechSynthesizer.SpeakCompleted -= speechSynthesizer_SpeakCompleted;
            speechSynthesizer.StateChanged -= speechSynthesizer_StateChanged;
            speechSynthesizer.Dispose();
        }

        #region Methods

        /// <summary>
        /// Speaks the desired text in the selected voice using the current Speed and Volume
        /// </summary>
        /// <param name="textToSpeak">The text to speak.</param>
        public void Read(string textToSpeak)
        {
            // Force to cancel any ongoing async jobs, to avoid the case the audio starts, but never ends.
            speechSynthesizer.SpeakAsyncCancelAll();
            // Read returns at once. Started and Completed arrive later through the synthesizer
            // events.
            speechSynthesizer.SpeakAsync(textToSpeak);
        }

        /// <summary>
        /// Pauses the reading
        /// </summary>
        public void Pause()
        {
            speechSynthesizer.Pause();
        }

        /// <summary>
        /// Resumes the reading of already started text
        /// </summary>
        public void Resume()
        {
            speechSynthesizer.Resume();
        }

        /// <summary>
        /// Cancels the speaking
        /// </summary>
        public void Cancel()
        {
            speechSynthesizer.SpeakAsyncCancelAll();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the given text has ended reading. 
        /// Any speech interrupted by cancel, resume, or read will also reach this event.
        /// </summary>
        public event EventHandler Completed
        {
            add
            {
                CompletedLocal += value;
            }
            remove
            {
                CompletedLocal -= value;
            }
        }
        private EventHandler CompletedLocal;
        /// <summary>
        /// Gets raised when the speech has started.
        /// </summary>
        public event EventHandler Started
        {
            add
            {
                StartedLocal += value;
            }
            remove
            {
                StartedLocal -= value;
            }
        }
        private EventHandler StartedLocal;
        #endregion
        #region Speech synthesizer events

        void speechSynthesizer_SpeakStarted(object sender, SpeakStartedEventArgs e)
        {
            if (StartedLocal != null)
            {
                // Listeners receive null EventArgs, so handlers must not read from the args.
                StartedLocal(this, null);
            }
        }

        void speechSynthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            if (CompletedLocal != null)
            {
                // This is raised for every finished or cancelled prompt, including those cancelled
                // by Read, Cancel or Dispose.
                CompletedLocal(this, null);
            }
        }

        void speechSynthesizer_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Only Speaking counts as reading, so both Paused and Ready set IsReading to false.
            if (e.State == SynthesizerState.Speaking)
            {
                IsReading = true;
            }
            else
            {
                IsReading = false;
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Returns the name of the first installed voice matching a semi-colon separated list of voices in the order of preference.
        /// The method uses the list present in m_IntalledVoices.
        /// The method also checks for the 'default' string and returns the selected system wide voice.
        /// </summary>
        /// <param name="name">Semi-colon separated list of voices in preference order.</param>
        /// <returns>A string containing the voice to use formatted for the speechSynthesizer.selectVoice method.</returns>
        private string GetVoiceByName(string name)
        {
            // Lowercased so the Contains checks below ignore case. Preference order comes from the
            // split: for "zira;david" every installed voice is tried against "zira" before "david"
            // is considered.
            name = name.ToLower();
            //check if there are more than one voice being requested
            string[] voices = name.Split(';');
            foreach (string voice in voices)
            {
                // Entries are matched by substring after lowercasing, so "default" anywhere in an
                // entry selects the current synthesizer voice, and an empty entry (from ";;" or a
                // trailing ";") matches the first installed voice.
                if (voice.Contains("default"))
                {
                    return speechSynthesizer.Voice.Name;
                }
                for (int i = 0; i < m_IntalledVoices.Count; ++i)
                {
                    InstalledVoice iv = m_IntalledVoices.ElementAt(i);
                    VoiceInfo vi = iv.VoiceInfo;
                    string vin = vi.Name.ToLower();
                    //ignore case for check
                    if (vin.Contains(voice))
                    {
                        //Return the first match.
                        return vi.Name;
                    }
                }
            }
            // Null means no entry matched, and SelectVoice then leaves the current voice and the
            // stored string unchanged.
            return null;
        }

        /// <summary>
        /// Selects a voice from a given list semi-colon separated.
        /// </summary>
        /// <param name="DesiredVoices">Semi-colon separated list of voices in preference order</param>
        private void SelectVoice(string DesiredVoices)
        {
            //Check if DesiredVoices is not null otherwise quit.
            if (DesiredVoices == null)
            {
                // A null request is ignored, so Voice cannot be reset to null once set.
                return;
            }
            //try and get the voice by name
            string voice = GetVoiceByName(DesiredVoices);
            if (voice != null)
            {
                //If the voice being asked for is the current voice set then we stop;
                if (voice == m_vVoice.Name)
                {
                    // Returning here leaves m_sVoices as it was, so Voice keeps the earlier
                    // request string even when the new request names the same voice.
                    return;
                }
                // SelectVoice can throw for a name it cannot use. In that case the stored voice
                // and request string keep their old values and no notification is sent.
                try
                {
                    //Actually make the synthesizer switch the voice
                    speechSynthesizer.SelectVoice(voice);
                    //And if it worked set the local variables
                    m_vVoice = speechSynthesizer.Voice;
                    // The request string is stored as given, not the resolved name, so Voice
                    // returns the whole preference list such as "Zira;default".
                    m_sVoices = DesiredVoices;
                    this.NotifyPropertyChanged("Voice");
                }
                catch (Exception)
                {
                    //Something went wrong while trying to switch to the new voice
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Provides information about an installed voice.
    /// </summary>
    public class InstalledVoiceInfo
    {
        /// <summary>
        /// Gets the name of the installed voice.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the culture of the installed voice.
        /// </summary>
        public string Language
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the gender of the installed voice.
        /// </summary>
        public string Gender
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the age of the installed voice.
        /// </summary>
        public string Age
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the description of the installed voice.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Constructs the class with an already obtained voice.
        /// </summary>
        /// <param name="voiceInfo">Generally obtained by an installed voice.</param>
        public InstalledVoiceInfo(VoiceInfo voiceInfo)
        {
            // Age and Gender are flattened to their enum names, and Language holds the culture
            // name such as "en-US".
            this.Age = voiceInfo.Age.ToString();
            this.Language = voiceInfo.Culture.Name;
            this.Description = voiceInfo.Description;
            this.Gender = voiceInfo.Gender.ToString();
            this.Name = voiceInfo.Name;
        }
    }
}
