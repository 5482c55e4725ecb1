// Stand-in for TextMeshPro (TMPro): only the members that the project's scripts call. It is not TextMeshPro.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TMP_InputField : Selectable
    {
        public static TMP_InputField Enfocado { get; private set; }
        public string text = "";
        public bool isFocused => Enfocado == this;
        public void ActivateInputField() => Enfocado = this;
        public void Select() => Enfocado = this;
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int valor;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged { get; private set; } = new DropdownEvent();

        public int value
        {
            get => valor;
            set
            {
                int previo = valor;
                SetValueWithoutNotify(value);
                if (valor != previo) onValueChanged.Invoke(valor);
            }
        }

        public void SetValueWithoutNotify(int input) => valor = options.Count == 0 ? 0 : Mathf.Min(System.Math.Max(input, 0), options.Count - 1);

        /// <summary>
        /// This stub does nothing here, whereas TextMeshPro redraws the caption to show the
        /// selected option.
        /// </summary>
        public void RefreshShownValue() { }
        public void ClearOptions() { options.Clear(); valor = 0; }
        public void AddOptions(List<string> opciones) => options.AddRange(opciones.Select(o => new OptionData(o)));
    }
}
