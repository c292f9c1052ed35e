// Stand-in for the Unity engine (UnityEngine): the on-screen keyboard, completed by the host through current.Finish/Cancel.
namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's on-screen keyboard; Open replaces current and ignores every option, and the
    /// host finishes it with Finish or Cancel, which set done and clear current.
    /// </summary>
    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public static bool hideInput;
        public static TouchScreenKeyboard current { get; private set; }

        public string text;
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public bool active;

        TouchScreenKeyboard(string text)
        {
            this.text = text;
            active = true;
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            if (current != null && current.active)
                current.active = false;
            current = new TouchScreenKeyboard(text ?? "");
            return current;
        }

        // The user typed text and pressed done.
        public void Finish(string typed)
        {
            text = typed;
            done = true;
            active = false;
            if (current == this)
                current = null;
        }

        // The user dismissed the keyboard.
        public void Cancel()
        {
            wasCanceled = true;
            done = true;
            active = false;
            if (current == this)
                current = null;
        }

        internal static void Clear()
        {
            current = null;
            hideInput = false;
        }
    }
}
