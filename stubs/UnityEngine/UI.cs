// Stand-in for the Unity engine's UI: an Image holds its colour and a Dropdown fires onValueChanged when its
// value changes. It is not Unity; see the README.
using System;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Dropdown : Behaviour
    {
        private int _value;

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>
        /// Setting a new index fires onValueChanged, as picking it in the list does.
        /// </summary>
        public int value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public class DropdownEvent
        {
            private Action<int> _listeners;

            public void AddListener(Action<int> call)
            {
                _listeners += call;
            }

            internal void Invoke(int value)
            {
                _listeners?.Invoke(value);
            }
        }
    }
}
