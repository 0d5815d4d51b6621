// Stand-in for the maker's ControlLibrary (not available): speech output through System.Speech.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ControlLibrary
{
    public class SapiTalk
    {
        /// <summary>One installed voice.</summary>
        public class TalkInfo
        {
            public string Name { get; set; }
        }

        private SpeechSynthesizer _synth;
        private Dictionary<int, TalkInfo> _list = new Dictionary<int, TalkInfo>();
        private int _avatorNo;

        public SapiTalk()
        {
            try
            {
                var synth = new SpeechSynthesizer();
                if (synth.GetInstalledVoices().Any(v => v.Enabled))
                {
                    _synth = synth;
                }
                else
                {
                    synth.Dispose();
                }
            }
            catch (Exception)
            {
                // No speech synthesis on this system (or no voice): Enable stays false.
                _synth = null;
            }
        }

        /// <summary>True when a synthesizer with at least one installed voice could be made.</summary>
        public bool Enable => _synth != null;

        /// <summary>Speech output on or off; callers check it before Readaloud.</summary>
        public bool Talk { get; set; }

        /// <summary>Kept as set by the caller ("Voice" for non-Japanese cultures).</summary>
        public string Tag { get; set; }

        /// <summary>Key of the selected voice in the list made by Talkers; setting it selects that voice.</summary>
        public int AvatorNo
        {
            get
            {
                return _avatorNo;
            }
            set
            {
                if (_synth == null || !_list.TryGetValue(value, out TalkInfo info))
                {
                    return;
                }
                try
                {
                    _synth.SelectVoice(info.Name);
                    _avatorNo = value;
                }
                catch (Exception)
                {
                    // The voice could not be selected (e.g. disabled since): keep the current one.
                }
            }
        }

        /// <summary>
        /// Installed voices of the culture given as a hex LCID (all installed voices where none matches),
        /// keyed from 0; selects talker where it is a key, else key 0.
        /// </summary>
        public Dictionary<int, TalkInfo> Talkers(string lcidHex, int talker)
        {
            _list = new Dictionary<int, TalkInfo>();
            if (_synth == null)
            {
                return _list;
            }
            ReadOnlyCollection<InstalledVoice> voices = null;
            try
            {
                var culture = new CultureInfo(int.Parse(lcidHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                voices = _synth.GetInstalledVoices(culture);
            }
            catch (Exception)
            {
                // Unknown LCID: fall back to all voices below.
            }
            if (voices == null || !voices.Any(v => v.Enabled))
            {
                voices = _synth.GetInstalledVoices();
            }
            foreach (var voice in voices.Where(v => v.Enabled))
            {
                _list.Add(_list.Count, new TalkInfo { Name = voice.VoiceInfo.Name });
            }
            AvatorNo = _list.ContainsKey(talker) ? talker : 0;
            return _list;
        }

        /// <summary>Speaks the text with the selected voice.</summary>
        public void Readaloud(string text, bool async)
        {
            if (_synth == null)
            {
                return;
            }
            try
            {
                if (async)
                {
                    _synth.SpeakAsync(text);
                }
                else
                {
                    _synth.Speak(text);
                }
            }
            catch (Exception)
            {
                // No audio output or empty text: nothing is spoken.
            }
        }

        public void SpeakAsyncCancelAll()
        {
            _synth?.SpeakAsyncCancelAll();
        }

        /// <summary>Gives the button a context menu of the voices; choosing one selects it.</summary>
        public void SetPopupMenu(ImageButton button, Dictionary<int, TalkInfo> list)
        {
            if (button == null || list == null || list.Count == 0)
            {
                return;
            }
            var menu = new ContextMenu();
            foreach (var pair in list)
            {
                int key = pair.Key;
                var item = new MenuItem();
                item.Header = pair.Value.Name;
                item.Tag = key;
                item.Click += (s, e) =>
                {
                    AvatorNo = key;
                    UpdateChecks(menu);
                    SetVoiceTip(button, list);
                };
                menu.Items.Add(item);
            }
            // AvatorNo may also be changed elsewhere (Cancel), so the checks are refreshed on opening.
            menu.Opened += (s, e) => UpdateChecks(menu);
            UpdateChecks(menu);
            button.ContextMenu = menu;
        }

        /// <summary>Sets the button's tooltip to the current voice's name.</summary>
        public void SetVoiceTip(ImageButton button, Dictionary<int, TalkInfo> list)
        {
            if (button == null || list == null || !list.TryGetValue(AvatorNo, out TalkInfo info))
            {
                return;
            }
            button.ToolTip = info.Name;
        }

        private void UpdateChecks(ContextMenu menu)
        {
            foreach (var obj in menu.Items)
            {
                if (obj is MenuItem item)
                {
                    item.IsChecked = (int)item.Tag == AvatorNo;
                }
            }
        }
    }
}
