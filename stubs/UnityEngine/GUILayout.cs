// Stand-in for Unity's engine (UnityEngine): GUILayout, the immediate-mode debug GUI; nothing is drawn, calls answer defaults.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly float _value;

        internal GUILayoutOption(float value)
        {
            _value = value;
        }
    }

    public static partial class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(height);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(minHeight);

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        /// <summary>
        /// Always false here, so code behind a debug button never runs, whereas Unity returns true
        /// on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            return selected;
        }
    }
}
