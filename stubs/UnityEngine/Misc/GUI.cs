// Part of the engine stand-in: the immediate-mode GUI (GUI, GUILayout, GUIUtility). Nothing is drawn:
// labels and boxes do nothing, buttons are never clicked, toggles keep their value;
// systemCopyBuffer keeps its text.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
        }

        public static void Box(string text)
        {
        }

        public static bool Button(string text)
        {
            return false;
        }
    }

    public static class GUIUtility
    {
        static string copyBuffer = "";

        public static string systemCopyBuffer {
            get { return copyBuffer; }
            set { copyBuffer = value ?? ""; }
        }
    }
}
