// Stand-in for TextMesh Pro's TMP_Dropdown: a value set stays within the options and raises onValueChanged when it
// changes; ClearOptions keeps the value, as PanelDeviceScanner.RefreshDeviceOptions expects.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();

        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get { return _value; }
            set
            {
                int clamped = Math.Max(0, Math.Min(value, options.Count - 1));
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(_value);
            }
        }

        public void ClearOptions()
        {
            // TextMesh Pro's ClearOptions resets the value too; this stub leaves it unchanged.
            options.Clear();
        }

        // Unity redraws the caption here; the host reads options[value] itself.
        public void RefreshShownValue()
        {
        }
    }
}
