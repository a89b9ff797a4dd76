/*
 * Reads with one cursor, pos, that every helper shares and moves past whatever it consumed: read
 * jumps from one '<' to the next, and each branch hands pos to startsWith, skipPast, readName or
 * readAttributes. Open elements are tracked only through current and its parentNode links. An
 * opening tag that does not close itself becomes current. A closing tag must name current before
 * current moves back to its parent. xml and pos are reset on each call to read.
 */
using System;
using System.Net;

// Reads an XML text into a tree of XMLNode. The returned root holds the document's top nodes; the
// declaration <?xml ...?> is kept as a node named "?xml" that holds the rest of the document.
// Comments, DOCTYPE and text are skipped; a broken document throws.
public class XMLReader
{
    private string xml;
    private int pos;

    public XMLNode read(string xml)
    {
        this.xml = xml;
        pos = 0;
        XMLNode root = new XMLNode();
        XMLNode current = root;

        while (true)
        {
            // Whatever lies before the next '<' is jumped over. With no '<' left, the loop ends
            // and the open-element check after it decides the result.
            int start = xml.IndexOf('<', pos);
            if (start < 0)
            {
                break;
            }
            pos = start;

            if (startsWith("<!--"))
            {
                skipPast("-->");
            }
            else if (startsWith("<![CDATA["))
            {
                skipPast("]]>");
            }
            else if (startsWith("<!") || (startsWith("<?") && !startsWith("<?xml ") && !startsWith("<?xml?")))
            {
                // Any other <?...?> is skipped whole, and so is "<?xml-stylesheet ...". Only
                // "<?xml " and "<?xml?" reach the last branch, where the declaration becomes a
                // node.
                skipPast(">");
            }
            else if (startsWith("</"))
            {
                pos += 2;
                string name = readName();
                skipPast(">");
                // For <a><b></a>, current is b when </a> arrives, so this throws. A closing tag
                // with no element open also throws.
                if (current == root || current.tagName != name)
                {
                    throw new Exception("XMLReader: unexpected </" + name + ">");
                }
                current = current.parentNode;
            }
            else
            {
                pos++;
                XMLNode node = new XMLNode();
                node.tagName = readName();
                if (node.tagName.Length == 0)
                {
                    throw new Exception("XMLReader: tag without a name at " + start);
                }
                // The declaration ends with "?>", so readAttributes reports it as self-closing. It
                // is still made current, so the elements after it become its children.
                bool isDeclaration = node.tagName == "?xml";
                bool selfClosing = readAttributes(node);
                node.parentNode = current;
                current.children.Add(node);
                if (!selfClosing || isDeclaration)
                {
                    current = node;
                }
            }
        }

        // A declaration never closes; any other element left open means a cut document.
        if (current != root && !(current.tagName == "?xml" && current.parentNode == root))
        {
            throw new Exception("XMLReader: <" + current.tagName + "> is not closed");
        }
        return root;
    }

    private bool startsWith(string s)
    {
        // When fewer than s.Length characters remain, the compare sees a difference and gives
        // false, so a match is never claimed past the end of the text.
        return string.CompareOrdinal(xml, pos, s, 0, s.Length) == 0;
    }

    private void skipPast(string end)
    {
        int i = xml.IndexOf(end, pos, StringComparison.Ordinal);
        if (i < 0)
        {
            throw new Exception("XMLReader: missing " + end + " after " + pos);
        }
        // pos lands just after the terminator. The next search for '<' starts there.
        pos = i + end.Length;
    }

    private void skipSpaces()
    {
        while (pos < xml.Length && char.IsWhiteSpace(xml[pos]))
        {
            pos++;
        }
    }

    private string readName()
    {
        int start = pos;
        while (pos < xml.Length)
        {
            char c = xml[pos];
            // A '?' ends a name only after its first character. This way "?xml" is read whole,
            // while the "?" of a "?>" after a name is left for readAttributes. The result can be
            // empty, and both callers throw on that.
            if (char.IsWhiteSpace(c) || c == '>' || c == '/' || c == '=' || (c == '?' && pos > start))
            {
                break;
            }
            pos++;
        }
        return xml.Substring(start, pos - start);
    }

    // Reads the attributes up to the end of the tag; returns true for a tag that closes itself.
    private bool readAttributes(XMLNode node)
    {
        while (true)
        {
            skipSpaces();
            if (pos >= xml.Length)
            {
                throw new Exception("XMLReader: <" + node.tagName + "> is not ended");
            }
            if (xml[pos] == '>')
            {
                pos++;
                return false;
            }
            // "?>" ends the declaration the same way "/>" ends an empty element.
            if (startsWith("/>") || startsWith("?>"))
            {
                pos += 2;
                return true;
            }
            string name = readName();
            if (name.Length == 0)
            {
                throw new Exception("XMLReader: bad attribute in <" + node.tagName + ">");
            }
            skipSpaces();
            string value = string.Empty;
            if (pos < xml.Length && xml[pos] == '=')
            {
                pos++;
                skipSpaces();
                if (pos >= xml.Length || (xml[pos] != '"' && xml[pos] != '\''))
                {
                    throw new Exception("XMLReader: unquoted value of " + name + " in <" + node.tagName + ">");
                }
                char quote = xml[pos];
                // The value runs to the next quote of the same kind, so the other kind may appear
                // inside it. Entities in the value, such as &amp;, are decoded.
                int end = xml.IndexOf(quote, pos + 1);
                if (end < 0)
                {
                    throw new Exception("XMLReader: unclosed value of " + name + " in <" + node.tagName + ">");
                }
                value = WebUtility.HtmlDecode(xml.Substring(pos + 1, end - pos - 1));
                pos = end + 1;
            }
            // An attribute given twice keeps its last value. One written without '=' gets an empty
            // string.
            node.attributes[name] = value;
        }
    }
}
