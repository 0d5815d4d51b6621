// Stand-in for the maker's ControlLibrary (not available): voice commands through System.Speech recognition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Speech.Recognition;
using System.Threading;

namespace ControlLibrary
{
    public delegate void EventRecognitionHandler(object sender, ListenArgs e);

    /// <summary>A recognized phrase.</summary>
    public class ListenArgs : EventArgs
    {
        public ListenArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class SapiListen
    {
        private SpeechRecognitionEngine _engine;
        private SynchronizationContext _context;
        // A RecognizeAsync is running and its RecognizeCompleted has not come yet.
        private bool _busy;
        private bool _resume;

        /// <summary>Raised on the thread that called Initialize for each recognized phrase.</summary>
        public event EventRecognitionHandler EventRecognition;

        /// <summary>True when Initialize could make a recognizer on the default microphone.</summary>
        public bool Enable => _engine != null;

        /// <summary>True while continuous recognition is on.</summary>
        public bool Active { get; private set; }

        /// <summary>Makes a recognizer of the culture given as a hex LCID on the default microphone.</summary>
        public bool Initialize(string lcidHex)
        {
            SpeechRecognitionEngine engine = null;
            try
            {
                var culture = new CultureInfo(int.Parse(lcidHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                engine = new SpeechRecognitionEngine(culture);
                engine.SetInputToDefaultAudioDevice();
                engine.SpeechRecognized += Engine_SpeechRecognized;
                engine.RecognizeCompleted += Engine_RecognizeCompleted;
                _context = SynchronizationContext.Current;
                _engine = engine;
                return true;
            }
            catch (Exception)
            {
                // No recognizer for the culture, no microphone or no speech platform.
                engine?.Dispose();
                return false;
            }
        }

        /// <summary>Replaces the grammar with exactly the given phrases.</summary>
        public void SetRule(List<string> phrases)
        {
            if (_engine == null)
            {
                return;
            }
            _engine.UnloadAllGrammars();
            if (phrases == null || phrases.Count == 0)
            {
                return;
            }
            var builder = new GrammarBuilder(new Choices(phrases.ToArray()));
            builder.Culture = _engine.RecognizerInfo.Culture;
            _engine.LoadGrammar(new Grammar(builder));
        }

        /// <summary>Stops recognition before a grammar change; Resume restarts it if it was on.</summary>
        public void Pause()
        {
            if (_engine == null)
            {
                return;
            }
            _resume = Active;
            if (Active)
            {
                Stop();
            }
        }

        public void Resume()
        {
            if (_engine == null)
            {
                return;
            }
            if (_resume)
            {
                Start();
            }
            _resume = false;
        }

        /// <summary>Starts or stops continuous recognition; returns whether it is now in that state.</summary>
        public bool SetState(bool on)
        {
            if (_engine == null || _engine.Grammars.Count == 0)
            {
                return false;
            }
            if (on)
            {
                return Start();
            }
            Stop();
            return true;
        }

        private bool Start()
        {
            Active = true;
            if (_busy)
            {
                // A cancel is still winding down; its RecognizeCompleted restarts recognition.
                return true;
            }
            try
            {
                _engine.RecognizeAsync(RecognizeMode.Multiple);
                _busy = true;
            }
            catch (Exception)
            {
                // No grammar loaded or the audio input is gone.
                Active = false;
            }
            return Active;
        }

        private void Stop()
        {
            Active = false;
            if (_busy)
            {
                _engine.RecognizeAsyncCancel();
            }
        }

        private void Engine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            string text = e.Result.Text;
            Post(() =>
            {
                // A result arriving after recognition was turned off is dropped.
                if (Active)
                {
                    EventRecognition?.Invoke(this, new ListenArgs(text));
                }
            });
        }

        private void Engine_RecognizeCompleted(object sender, RecognizeCompletedEventArgs e)
        {
            bool failed = e.Error != null;
            Post(() =>
            {
                _busy = false;
                if (failed)
                {
                    Active = false;
                }
                else if (Active)
                {
                    Start();
                }
            });
        }

        private void Post(Action action)
        {
            if (_context != null)
            {
                _context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
