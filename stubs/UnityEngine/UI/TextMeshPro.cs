// Stand-in for TextMesh Pro (TMPro): text with rich-text tags stripped and <link="id">text</link> parsed into
// textInfo.linkInfo; links are found at a point by laying the visible lines top to bottom in the object's rect.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID() { return linkId ?? string.Empty; }
        public string GetLinkText() { return linkText ?? string.Empty; }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        internal string visibleText = "";
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex tagPattern = new Regex("<(/?)([^<>]*)>");

        [SerializeField] private string textValue = "";
        public float fontSize = 36f;
        public bool richText = true;
        [System.NonSerialized] private TMP_TextInfo info;
        [System.NonSerialized] private string parsedText;

        public string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (info == null || !ReferenceEquals(parsedText, textValue)) parse();
                return info;
            }
        }

        public void ForceMeshUpdate()
        {
            parse();
        }

        private void parse()
        {
            parsedText = textValue;
            info = new TMP_TextInfo { textComponent = this };
            StringBuilder visible = new StringBuilder();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            int position = 0;
            int openLink = -1;
            string source = textValue ?? "";
            // Every <...> is removed here, known tag or not. TMP shows a tag it does not recognise
            // as plain text.
            foreach (Match match in richText ? tagPattern.Matches(source) : (IEnumerable<Match>)new Match[0])
            {
                visible.Append(source, position, match.Index - position);
                position = match.Index + match.Length;
                string body = match.Groups[2].Value;
                bool closing = match.Groups[1].Value == "/";
                if (!closing && body.StartsWith("link"))
                {
                    string id = body.Length > 4 && body[4] == '=' ? body.Substring(5).Trim('"', '\'') : "";
                    // string.GetHashCode is used here, which need not match the hash TMP gives the
                    // same link id.
                    links.Add(new TMP_LinkInfo { textComponent = this, hashCode = id.GetHashCode(), linkId = id, linkTextfirstCharacterIndex = visible.Length });
                    openLink = links.Count - 1;
                }
                else if (closing && body == "link" && openLink >= 0)
                {
                    closeLink(links, openLink, visible);
                    openLink = -1;
                }
            }
            visible.Append(source, position, source.Length - position);
            if (openLink >= 0)
            {
                closeLink(links, openLink, visible);
            }
            info.visibleText = visible.ToString();
            info.characterCount = visible.Length;
            // Only '\n' starts a line here. TMP also counts lines made by word wrapping.
            info.lineCount = info.visibleText.Split('\n').Length;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
        }

        // Ends the open link at the current end of the visible text.
        private static void closeLink(List<TMP_LinkInfo> links, int openLink, StringBuilder visible)
        {
            TMP_LinkInfo link = links[openLink];
            link.linkTextLength = visible.Length - link.linkTextfirstCharacterIndex;
            link.linkText = visible.ToString(link.linkTextfirstCharacterIndex, link.linkTextLength);
            links[openLink] = link;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // The rect is split into equal rows, one per line ('\n'), top to bottom; each row into equal columns, one per character
        // of the longest line, left to right. The camera is not used: the stand-in's UI lives in screen pixels.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            TMP_TextInfo info = text.textInfo;
            RectTransform rectTransform = text.transform as RectTransform;
            if (info.linkCount == 0 || rectTransform == null) return -1;
            string[] lines = info.visibleText.Split('\n');
            int longest = 1;
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            Rect rect = rectTransform.rect;
            Vector3 local = text.transform.InverseTransformPoint(position);
            if (rect.width <= 0f || rect.height <= 0f || local.x < rect.xMin || local.x >= rect.xMax || local.y > rect.yMax || local.y <= rect.yMin) return -1;
            int row = (int)((rect.yMax - local.y) / (rect.height / lines.Length));
            int column = (int)((local.x - rect.xMin) / (rect.width / longest));
            if (row >= lines.Length || column >= lines[row].Length) return -1;
            int characterIndex = column;
            for (int i = 0; i < row; i++) characterIndex += lines[i].Length + 1;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (characterIndex >= link.linkTextfirstCharacterIndex && characterIndex < link.linkTextfirstCharacterIndex + link.linkTextLength) return i;
            }
            return -1;
        }
    }
}
