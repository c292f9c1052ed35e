// Stand-in for Unity UI (UnityEngine.UI): Text, ScrollRect and VerticalLayoutGroup (plain state holders; no layout is done).
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class ScrollRect : Behaviour
    {
        RectTransform contentRef;
        float verticalPos = 1f;

        public RectTransform content { get { return contentRef; } set { contentRef = value; } }
        /// <summary>
        /// The value is only stored here; Unity derives it from the content's position and moves
        /// the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition { get { return verticalPos; } set { verticalPos = Mathf.Clamp01(value); } }
    }

    public class VerticalLayoutGroup : Behaviour
    {
        RectOffset paddingRef = new RectOffset();
        public RectOffset padding { get { return paddingRef; } set { paddingRef = value; } }
    }
}
