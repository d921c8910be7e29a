// Stand-in for the Input System's keyboard (UnityEngine.InputSystem): the host presses and releases
// keys between frames.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The keys the game reads.
    /// </summary>
    public enum Key
    {
        Space, A, C, D, E, F, H, K, Q, S, W, Z, Digit1, Digit2, Digit3, Digit4, Escape, LeftCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow
    }

    /// <summary>
    /// One key: held while pressed, and pressed this frame only in the first frame after the press.
    /// </summary>
    public class KeyControl
    {
        private int pressFrame = -1;

        public bool isPressed { get; internal set; }

        public bool wasPressedThisFrame => pressFrame == Host.frameCount;

        internal void Press(int frame)
        {
            if (!isPressed) pressFrame = frame;
            isPressed = true;
        }
    }

    /// <summary>
    /// The keyboard, always present.
    /// </summary>
    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out KeyControl control)) keys[key] = control = new KeyControl();
                return control;
            }
        }

        public KeyControl aKey => this[Key.A];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl hKey => this[Key.H];
        public KeyControl kKey => this[Key.K];
        public KeyControl qKey => this[Key.Q];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
    }
}
