// Stand-in for Unity's immediate-mode GUI (no Unity code; written from the game's calls). Nothing is drawn:
// GUI.Label draws nothing; it keeps the texts labelled in the last OnGUI pass in Labels (the Player's ls shows them).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static readonly System.Collections.Generic.List<string> Labels = new System.Collections.Generic.List<string>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Labels.Add(text);
        }
    }
}
