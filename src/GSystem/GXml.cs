/*
 * Keeps an XML document as a tree of GXmlNode objects and reads and writes it as text through
 * GStream with a hand-written parser and printer. GXml owns an untagged container node whose
 * children are the top-level elements. LoadFromStream clears that container and runs Read, which
 * recurses through ReadNode and Read for each element while pulling characters from GXml.GetChar
 * and UngetChar. SaveToStream walks the same tree with Write. Callers build and query the tree
 * with slash-separated paths such as "a/b" through AddTag and Find. Results come back as GResult
 * codes, where False usually means "absent" or "no match" rather than an error.
 */
using System.Text;

using GSystem;
using System.Collections.Generic;
using System;

namespace GSystem
{
    /// <summary>
    /// One element: a tag, a text value, attributes, ordered children and a parent link; a node
    /// with a null tag acts as the untagged container used by GXml, writing only its children and
    /// rejecting any closing tag when read.
    /// </summary>
    public class GXmlNode
    {
        private string m_pTag;
        private string m_pValue;
        /// <summary>
        /// Children in document order; Write emits them in this order, and GXml.GetRoot reads this
        /// list directly.
        /// </summary>
        public List<GXmlNode> m_nodes = new List<GXmlNode>();
        /// <summary>
        /// Set by the constructor and by AddNode; DeleteNode leaves the removed child's link in
        /// place.
        /// </summary>
        private GXmlNode m_pParent;
        XmlAttributeList m_attributes = new XmlAttributeList();

        public GXmlNode(GXmlNode pParent, string pTag, string pValue)
        {
            m_pTag = pTag;
            m_pValue = pValue;
            m_pParent = pParent;
        }
        /// <summary>
        /// The new child's value stays null until SetValue, so GetValue reports False for it.
        /// </summary>
        static GXmlNode GCreateGXmlNode(GXmlNode pParent, string pTag)
        {
            return new GXmlNode(pParent, pTag, null);
        }
        /// <summary>
        /// Only the children are dropped; tag, value and attributes are kept.
        /// </summary>
        public void Clear()
        {
            m_nodes.Clear();
        }
        GResult WriteSpaces(GStream pFile, int level)
        {
            GResult res;

            // Each level is two spaces: level 3 writes 6 spaces, and a negative level, such as the
            // -1 GXml passes for its container, writes none.
            level *= 2;
            while (--level >= 0)
            {
                if ((res = pFile.PutChar(' ')) != GResult.Ok)
                    return res;
            }
            return GResult.Ok;
        }
        GResult WriteTag(GStream pFile)
        {
            GResult res;

            if ((res = pFile.WriteString($"<{m_pTag}")) != GResult.Ok)
                return res;
            // Assembla os atributos...
            if (m_attributes.Count != 0)
            {
                for (int val = 0; val < m_attributes.Count; val++)
                {
                    XmlAttribute attr = m_attributes[val];

                    // An attribute with a null value is skipped entirely, name included; the value
                    // is escaped by WriteValue, so a quote inside it comes out as &quot;.
                    if (attr.m_pValue != null)
                    {
                        if ((res = pFile.WriteString($" {attr.m_pTag}=\"")) != GResult.Ok || (res = WriteValue(pFile, attr.m_pValue)) != GResult.Ok || (res = pFile.PutChar('"')) != GResult.Ok)
                            return res;
                    }
                }
            }
            return pFile.PutChar('>');
        }
        /// <summary>
        /// Escapes the five XML special characters in element text and attribute values.
        /// </summary>
        GResult WriteValue(GStream pFile, string pValue)
        {
            GResult res = GResult.Ok;

            // Stops at the first failed write and returns that result; an empty string writes
            // nothing and returns Ok.
            for (int i = 0; i < pValue.Length; i++)
            {
                int ch = pValue[i];

                if (ch == '&')
                    res = pFile.WriteString("&amp;");
                else if (ch == '<')
                    res = pFile.WriteString("&lt;");
                else if (ch == '>')
                    res = pFile.WriteString("&gt;");
                else if (ch == '\'')
                    res = pFile.WriteString("&apos;");
                else if (ch == '"')
                    res = pFile.WriteString("&quot;");
                else
                    res = pFile.PutChar(ch);
                if (res != GResult.Ok)
                    break;
            }
            return res;
        }
        /// <summary>
        /// A leaf is written on one line as &lt;tag&gt;value&lt;/tag&gt;; an element with children
        /// gets its start tag on its own line, children one level deeper, and its end tag on a
        /// separate line at the same indent. For example, tag a holding child b with value "1", at
        /// level 0, gives "&lt;a&gt;", "  &lt;b&gt;1&lt;/b&gt;", "&lt;/a&gt;".
        /// </summary>
        public GResult Write(GStream pFile, int level)
        {
            GResult res;

            if (m_pTag != null)
            {
                WriteSpaces(pFile, level);

                if ((res = WriteTag(pFile)) != GResult.Ok)
                    return res;
                // The value is written only when there are no children, so text stored alongside
                // children, such as whitespace gathered by Read, is not written out.
                if (m_nodes.Count > 0)
                {
                    if ((res = pFile.PutChar('\n')) != GResult.Ok)
                        return res;
                }
                else if (m_pValue != null)
                {
                    if ((res = WriteValue(pFile, m_pValue)) != GResult.Ok)
                        return res;
                }
            }

            // For the untagged container only this loop runs, so it emits just its children at
            // level+1.
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if ((res = m_nodes[i].Write(pFile, level + 1)) != GResult.Ok)
                    return res;
            }
            if (m_pTag != null)
            {
                // The end tag is indented only when children were written on the lines above it; a
                // leaf's end tag follows its value on the same line.
                if (m_nodes != null && m_nodes.Count != 0)
                    WriteSpaces(pFile, level);
                if ((res = pFile.WriteString($"</{m_pTag}>\n")) != GResult.Ok)
                    return res;
            }
            return GResult.Ok;
        }

        /// <summary>
        /// pRet holds the current, already-read character and ends on the first non-whitespace one;
        /// a failed read stops the loop and its result is returned.
        /// </summary>
        GResult SkipSpaces(GXml pXml, ref int pRet)
        {
            GResult res = GResult.Ok;

            while (char.IsWhiteSpace((char)pRet))
            {
                if ((res = pXml.GetChar(out pRet)) != GResult.Ok)
                    break;
            }
            return res;
        }
        bool Isalnum(int ch)
        {
            return char.IsLetter((char)ch) || char.IsNumber((char)ch);
        }
        /// <summary>
        /// Entity names without the leading '&amp;', matched by XmlFixValue against the text right
        /// after an '&amp;'; pQuot and pDQuot both decode to '"'.
        /// </summary>
        static string pAmp = "amp;", pLt = "lt;", pGt = "gt;", pApos = "apos;", pQuot = "pquot;", pDQuot = "quot;";

        /// <summary>
        /// Decodes the named entities above and decimal "&amp;#NNN;" references; an '&amp;' that
        /// begins none of them is copied as is. For example "a&amp;lt;b" becomes "a&lt;b".
        /// </summary>
        string XmlFixValue(string pSrc)
        {
            StringBuilder sb = new StringBuilder();
            int val;

            for (int i = 0; i < pSrc.Length; i++)
            {
                int ch = pSrc[i];

                if (ch == '&')
                {
                    if (GSystem.CompareStrings(pAmp, pSrc.Substring(i + 1), pAmp.Length) == 0)
                    {
                        sb.Append('&');
                        // Stepping by the name length plus the loop's i++ moves past the whole
                        // entity: for "&amp;" at i, i moves 4 and then 1, landing just after ';'.
                        i += pAmp.Length;
                    }
                    else if (GSystem.CompareStrings(pDQuot, pSrc.Substring(i + 1), pDQuot.Length) == 0)
                    {
                        sb.Append('"');
                        i += pDQuot.Length;
                    }
                    else if (GSystem.CompareStrings(pLt, pSrc.Substring(i + 1), pLt.Length) == 0)
                    {
                        sb.Append('<');
                        i += pLt.Length;
                    }
                    else if (GSystem.CompareStrings(pGt, pSrc.Substring(i + 1), pGt.Length) == 0)
                    {
                        sb.Append('>');
                        i += pGt.Length;
                    }
                    else if (GSystem.CompareStrings(pApos, pSrc.Substring(i + 1), pApos.Length) == 0)
                    {
                        sb.Append('\'');
                        i += pApos.Length;
                    }
                    else if (GSystem.CompareStrings(pQuot, pSrc.Substring(i + 1), pQuot.Length) == 0)
                    {
                        sb.Append('"');
                        i += pQuot.Length;
                    }
                    else if (i + 1 < pSrc.Length && pSrc[i + 1] == '#')
                    {
                        // Digits are read in base 10 only, so "&#65;" gives 'A', while "&#x41;"
                        // gives char 0 followed by the literal "x41;"; the (char) cast keeps only
                        // the low 16 bits of larger numbers.
                        val = 0;
                        i += 2;
                        while (i < pSrc.Length && pSrc[i] >= '0' && pSrc[i] <= '9')
                        {
                            val = (val * 10) + pSrc[i] - '0';
                            i++;
                        }
                        sb.Append((char)val);

                        // Without a closing ';' the index steps back one, so the loop's i++ lands
                        // on that character and it is kept: for "&#65x", i stops at 'x' (4), drops
                        // to 3, and the loop resumes at 'x'.
                        if (i >= pSrc.Length || pSrc[i] != ';')
                            i--;
                    }
                    else
                        sb.Append((char)ch);
                }
                else
                    sb.Append((char)ch);
            }

            return sb.ToString();
        }

        /////////////////////////////////////////////////////////////////////
        // Parser Xml
        /////////////////////////////////////////////////////////////////////
        GResult ReadAttribute(GXml pXml, ref int pCh)
        {
            // Reads one name="value" pair starting at pCh and returns False when no name is found,
            // which ReadAttributes takes as the end of the list. '=' and the opening quote must
            // directly follow the name, so whitespace or a single quote there fails. On success
            // the decoded value is added and pCh is left on the character after the closing quote.
            GResult res;
            StringBuilder msg = new StringBuilder();
            string tag;

            if ((res = ReadLabel(pXml, out tag, ref pCh)) != GResult.Ok)
                return res;
            if (pCh != '=')
            {
                pXml.LogError("'=' expected");
                return GResult.Fail;
            }
            if ((res = pXml.GetChar(out pCh)) != GResult.Ok || pCh != '"')
            {
                pXml.LogError("'\"' expected");
                return GResult.Fail;
            }
            // Every character up to the next '"', including '<', '>' and newlines, becomes part of
            // the value.
            while ((res = pXml.GetChar(out pCh)) == GResult.Ok && pCh != '"')
            {
                msg.Append((char)pCh);
            }
            if (pCh != '"')
            {
                pXml.LogError("'\"' expected");
                return GResult.Fail;
            }
            string value = XmlFixValue(msg.ToString());
            if ((res = m_attributes.AddAttribute(tag, value)) == GResult.Ok)
                res = pXml.GetChar(out pCh);

            return res;
        }
        GResult ReadAttributes(GXml pXml, ref int pCh)
        {
            // Reads attributes until one does not return Ok; False, meaning no further name, is
            // the normal end and becomes Ok, leaving pCh on the character that stopped it,
            // typically '/' or '>'. Trailing spaces before '>' are allowed because ReadLabel skips
            // them first.
            GResult res;
            do
            {
                res = ReadAttribute(pXml, ref pCh);
            } while (res == GResult.Ok);
            if (res == GResult.False)
                res = GResult.Ok;

            return res;
        }
        GResult ReadLabel(GXml pXml, out string pLabel, ref int pCh)
        {
            // Skips whitespace from pCh, then gathers letters, digits, '_' and ':' while pCh ends
            // on the first other character. An empty name returns False, for example when pCh is
            // '>' or '/'. '-' and '.' are not name characters, so "<my-tag>" reads the name "my"
            // and then fails wanting '>'.
            GResult res;
            StringBuilder m_tag = new StringBuilder();

            pLabel = null;
            if ((res = SkipSpaces(pXml, ref pCh)) != GResult.Ok)
                return res;
            while (Isalnum(pCh) || pCh == '_' || pCh == ':')
            {
                m_tag.Append((char)pCh);
                if ((res = pXml.GetChar(out pCh)) != GResult.Ok)
                    break;
            }
            pLabel = m_tag.ToString();
            if (pLabel.Length == 0)
                return GResult.False;
            return GResult.Ok;
        }

        GResult ReadTag(GXml pXml, out string pTag)
        {
            // Called just after "</": reads the element name and requires '>' right after it, so
            // "</a >" fails; an empty name returns False, which Read passes back up.
            GResult res;
            int ch;

            pTag = null;
            if ((res = pXml.GetChar(out ch)) != GResult.Ok)
                return res;
            if ((res = ReadLabel(pXml, out pTag, ref ch)) != GResult.Ok)
                return res;
            if (ch != '>')
            {
                pXml.LogError("'>' expected");
                return GResult.Fail;
            }
            return GResult.Ok;
        }

        GResult ReadNode(GXml pXml)
        {
            // Called with the stream positioned at the element's first name character, which Read
            // has pushed back. AddTag with a single name always appends a new child, so repeated
            // sibling names give separate nodes in order. Attributes are read only when the name
            // is followed by a space; a tab or newline there fails with '>' expected. "<a/>" ends
            // at once with a null value, while otherwise the new node's Read consumes content up
            // to "</a>".
            GResult res;
            int ch;

            if ((res = pXml.GetChar(out ch)) != GResult.Ok)
                return res;
            string tag;

            if ((res = ReadLabel(pXml, out tag, ref ch)) != GResult.Ok)
                return res;
            if ((res = AddTag(tag, out GXmlNode node)) != GResult.Ok)
                return res;
            if (ch == ' ')
            {
                res = node.ReadAttributes(pXml, ref ch);
            }
            bool close;

            // After '/', only '>' is accepted, so "<a/ >" fails.
            if (close = ch == '/')
            {
                res = pXml.GetChar(out ch);
            }
            if (res == GResult.Ok)
            {
                if (ch != '>')
                {
                    res = GResult.Fail;
                    pXml.LogError("'>' expected");
                }
                else if (!close)
                {
                    res = node.Read(pXml);
                }
            }
            return res;
        }
        public GResult Read(GXml pXml)
        {
            // Reads this node's content. Text is gathered, child elements go through ReadNode, and
            // declarations and comments are skipped. A closing tag ends the loop only when its
            // name matches this node's tag. All text between children, whitespace included, is
            // joined and stored as the value at the end. For the untagged container the loop runs
            // to end of input and any closing tag at that level fails. Running out of input also
            // leaves the loop, and SetValue's Ok is returned in place of the read result, so an
            // element missing its end tag still loads.
            GResult res;
            int ch;
            StringBuilder m_msg = new StringBuilder();

            while ((res = pXml.GetChar(out ch)) == GResult.Ok)
            {
                if (ch == '<')
                {
                    if ((res = pXml.GetChar(out ch)) != GResult.Ok)  // Pula <.
                    {
                        pXml.LogError(string.Format("Invalid character {0}", (char)ch));
                        return res;
                    }
                    // Declarations and comments are skipped. "<?xml ...?>" ends at "?>", a comment
                    // "<!-- ... -->" at "->" and any other "<!...>", such as DOCTYPE, at the first '>'.
                    if (ch == '!' || ch == '?')
                    {
                        int lastCh = -1;
                        int lastCh2 = ch;

                        while ((res = pXml.GetChar(out ch)) == GResult.Ok)
                        {
                            if (lastCh == -1 && lastCh2 == '!')
                                lastCh2 = ch == '-' ? '-' : -1;
                            if ((lastCh == lastCh2 || lastCh2 == -1) && ch == '>')
                                break;
                            lastCh = ch;
                        }
                        continue;
                    }
                    if (ch == '/')
                    {
                        if ((res = ReadTag(pXml, out string tag)) != GResult.Ok)
                            return res;
                        if (m_pTag != null && GSystem.CompareStrings(tag, m_pTag) == 0)
                            break;
                        pXml.LogError(string.Format("The opening tag '{0}' does not match the closing '{1}'", m_pTag, tag));
                        return GResult.Fail;
                    }
                    // Pushing the peeked character back lets ReadNode read the name from its first
                    // character.
                    pXml.UngetChar(ch);
                    if ((res = ReadNode(pXml)) != GResult.Ok)
                        return res;
                }
                else
                    m_msg.Append((char)ch);
            }
            return SetValue(XmlFixValue(m_msg.ToString()));
        }
        /////////////////////////////////////////////////////////////////////
        // Leitura e escrita no XML
        /////////////////////////////////////////////////////////////////////
        GResult Clone(out GXmlNode pRet)
        {
            // Deep copy: tag, value and attributes are copied, and each child is cloned through
            // AddNode, which sets the copies' parent links; the copy itself has no parent until
            // AddNode attaches it.
            GResult res = GResult.Ok;
            GXmlNode node = new GXmlNode(null, m_pTag, m_pValue);

            if ((res = m_attributes.Clone(node.m_attributes)) == GResult.Ok)
            {
                foreach (GXmlNode n in m_nodes)
                    node.AddNode(n, true);
            }
            if (res == GResult.Ok)
                pRet = node;
            else
                pRet = null;
            return res;
        }
        public GResult AddNode(GXmlNode pSrc, bool clone)
        {
            // With clone false, the same object is attached: its parent becomes this node, but it
            // is not removed from any list it already sits in, so it can appear under two parents.
            GResult res;
            GXmlNode node;

            if (clone)
            {
                res = pSrc.Clone(out node);
            }
            else
            {
                res = GResult.Ok;
                node = pSrc;
            }
            if (res == GResult.Ok)
            {
                node.m_pParent = this;
                m_nodes.Add(node);
            }

            return res;
        }
        string ParseTag(string pTag, out string pRet)
        {
            // Splits a path at its first '/', putting the first segment in pRet and returning the
            // rest: "a/b/c" gives "a" and "b/c", while "a" and "a/" both give "a" and "", so a
            // trailing slash is ignored.
            StringBuilder sb = new StringBuilder();
            int len = pTag.Length;
            int i;

            for (i = 0; i < len; i++)
            {
                char ch = pTag[i];

                if (ch == '/')
                    break;
                sb.Append(ch);
            }
            pRet = sb.ToString();

            if (i >= len)
                return "";
            return pTag.Substring(i + 1);
        }
        public GResult AddTag(string pTag, out GXmlNode pRet)
        {
            int pIdx;
            return AddTag(pTag, out pRet, out pIdx);
        }
        public GResult AddTag(string pTag, out GXmlNode pRet, out int pIdx)
        {
            // Walks a slash path, reusing the first existing child for each intermediate segment
            // and creating it when absent, but always appending a new node for the last segment.
            // pRet is that node and pIdx its index in its parent's list. For example, on an empty
            // node AddTag("a/b") creates a and b; a second call reuses a and appends a second b
            // with pIdx 1. An empty first segment, as in "" or "/a", returns InvalidArg.
            GResult res;
            GXmlNode node;
            string tag;

            pRet = null;
            pIdx = -1;

            pTag = ParseTag(pTag, out tag);
            if (tag.Length < 1)
                return GResult.InvalidArg;
            // Find here looks only among direct children, with no value filter, and takes the
            // first match.
            if (pTag.Length == 0 || Find(tag, out node) != GResult.Ok)
            {
                node = GCreateGXmlNode(this, tag);
                pIdx = m_nodes.Count;
                m_nodes.Add(node);
            }
            if (pTag.Length != 0)
                res = node.AddTag(pTag, out pRet, out pIdx);
            else
            {
                pRet = node;
                res = GResult.Ok;
            }
            return res;
        }
        public GResult SetValue(string pValue)
        {
            m_pValue = pValue;
            return GResult.Ok;
        }
        public GResult AddTag(string pTag, string pValue)
        {
            GXmlNode info;
            int idx;
            return AddTag(pTag, pValue, out info, out idx);
        }
        public GResult AddTag(string pTag, string pValue, out GXmlNode pRet)
        {
            int pIdx;
            return AddTag(pTag, pValue, out pRet, out pIdx);
        }
        public GResult AddTag(string pTag, string pValue, out GXmlNode pRet, out int pIdx)
        {
            // The same path rules apply, so the valued node is always newly appended, and calling
            // this twice with one path leaves two nodes.
            GResult res;

            pRet = null;
            pIdx = -1;
            if ((res = AddTag(pTag, out pRet, out pIdx)) == GResult.Ok)
            {
                pRet.SetValue(pValue);
            }
            return res;
        }
        public GResult AddTagInt(string pTag, int value)
        {
            GXmlNode pRet;
            int pIdx;
            return AddTagInt(pTag, value, out pRet, out pIdx);
        }
        public GResult AddTagInt(string pTag, int value, out GXmlNode pRet, out int pIdx)
        {
            return AddTag(pTag, string.Format("{0}", value), out pRet, out pIdx);
        }
        public GResult AddTagBool(string pTag, bool value)
        {
            GXmlNode pRet;
            int pIdx;
            return AddTagBool(pTag, value, out pRet, out pIdx);
        }
        public GResult AddTagBool(string pTag, bool value, out GXmlNode pRet, out int pIdx)
        {
            // Stored as "1" or "0"; GetTagBool reads any nonzero number back as true.
            return AddTag(pTag, value ? "1" : "0", out pRet, out pIdx);
        }

        public GResult DeleteNode(int idx)
        {
            // Later children shift down by one, so pIdx values handed out earlier for them no
            // longer point at the same nodes.
            if (idx < 0 || idx >= m_nodes.Count)
                return GResult.InvalidArg;
            m_nodes.RemoveAt(idx);
            return GResult.Ok;
        }
        GResult DeleteNode(GXmlNode pNode)
        {
            // GXmlNode does not override Equals, so List.Remove matches the node by reference;
            // False means it is not a direct child.
            if (!m_nodes.Remove(pNode))
                return GResult.False;
            return GResult.Ok;
        }
        public GResult Find(string pTag, out GXmlNode pRet)
        {
            // The shorter overloads start searching at child index 0.
            int pIdx = 0;

            return Find(pTag, out pRet, null, false, ref pIdx);
        }
        GResult Find(string pTag, out GXmlNode pRet, string pValue)
        {
            int pIdx = 0;
            return Find(pTag, out pRet, pValue, false, ref pIdx);
        }
        public GResult Find(string pTag, out GXmlNode pRet, string pValue, bool create)
        {
            int pIdx = 0;
            return Find(pTag, out pRet, pValue, create, ref pIdx);
        }
        public GResult Find(string pTag, out GXmlNode pRet, string pValue, bool create, ref int pIdx)
        {
            // Searches a slash path one segment per level, starting at child index pIdx. On the
            // last segment, a child matches when its tag matches and, if pValue is given, its
            // value is non-null and equal to pValue. If no child matches, False is returned unless
            // create is set. In that case the missing path is appended and pValue set on its last
            // node. For example, Find("a/b", out n, "x", true) where a holds a b valued "y"
            // appends a new b valued "x" under that a.
            int i, idx = pIdx;

            pRet = null;
            string tag;

            pTag = ParseTag(pTag, out tag);
            if (tag.Length == 0)
                return GResult.InvalidArg;

            for (i = idx; i < m_nodes.Count; i++)
            {
                if (GSystem.CompareStrings(tag, m_nodes[i].m_pTag) == 0)
                {
                    if (pTag.Length != 0)
                    {
                        GResult res;
                        // The same pIdx is passed down, so a nonzero start index also applies to
                        // the child's list, and a match found this way leaves pIdx as its index
                        // within its own parent.
                        if ((res = m_nodes[i].Find(pTag, out pRet, pValue, create, ref pIdx)) == GResult.Ok)
                            break;
                        // False means this child's subtree has no match, so the search moves on to
                        // the next sibling with the same tag; any other failure returns at once.
                        if (res == GResult.False)
                            continue;
                        return res;
                    }
                    string v = m_nodes[i].m_pValue;
                    if (pValue == null || (v != null && GSystem.CompareStrings(pValue, v) == 0))
                    {
                        pIdx = i;
                        pRet = m_nodes[i];
                        break;
                    }
                }
            }
            if (pRet == null)
            {
                if (!create)
                    return GResult.False;
                GResult res;

                // A single segment makes AddTag append a new child instead of reusing one; pIdx
                // becomes its index in this node's list, and the rest of the path is created
                // beneath it.
                if ((res = AddTag(tag, out GXmlNode node, out pIdx)) != GResult.Ok)
                    return res;
                if (pTag.Length != 0)
                {
                    if ((res = node.Find(pTag, out pRet, pValue, create)) != GResult.Ok)
                        return res;
                }
                else
                {
                    if (pValue != null)
                        node.SetValue(pValue);
                    pRet = node;
                }
            }
            return GResult.Ok;
        }
        public GResult GetAttribute(string pTag, out string pRet)
        {
            // When the name is absent, FindAttribute's result is passed back; an attribute present
            // with a null value gives False and a null pRet.
            GResult res;

            pRet = null;
            if ((res = m_attributes.FindAttribute(pTag, out XmlAttribute attr)) == GResult.Ok)
            {
                if ((pRet = attr.m_pValue) == null)
                    res = GResult.False;
            }
            return res;
        }
        public GResult GetAttributeInt(string pTag, out int value, int def = 0)
        {
            // def survives only when the attribute is missing or null; when the text is not an
            // integer, TryParse sets value to 0 and Fail is returned, so "abc" with def 5 gives 0.
            GResult res;

            value = def;
            if ((res = GetAttribute(pTag, out string sValue)) != GResult.Ok)
                return res;
            if (Int32.TryParse(sValue, out value))
                return GResult.Ok;
            return GResult.Fail;
        }
        GResult GetAttributeFromIndex(int idx, out string pTag, out string pValue)
        {
            pTag = null;
            pValue = null;
            if (idx < 0 || idx >= m_attributes.Count)
                return GResult.InvalidArg;
            pTag = m_attributes[idx].m_pTag;
            pValue = m_attributes[idx].m_pValue;
            return GResult.Ok;
        }
        GResult GetAttributesCount(out int pRet)
        {
            pRet = m_attributes.Count;
            return GResult.Ok;
        }
        public GResult GetChild(int idx, out GXmlNode pRet)
        {
            pRet = null;
            if (idx < 0 || idx >= m_nodes.Count)
                return GResult.InvalidArg;
            pRet = m_nodes[idx];
            return GResult.Ok;
        }
        public GResult GetChildCount(out int pRet)
        {
            pRet = m_nodes.Count;
            return GResult.Ok;
        }
        GResult GetIntValue(out int pRet)
        {
            // A null value returns False with 0; an unparsable one, including the empty string
            // Read stores for "<n></n>", also gives 0 and False.
            GResult res;
            pRet = 0;

            if ((res = GetValue(out string pVal)) != GResult.Ok)
                return res;
            if (Int32.TryParse(pVal, out pRet))
                return GResult.Ok;
            return GResult.False;
        }
        public GResult GetParent(out GXmlNode pRet)
        {
            // Top-level elements report the untagged container as their parent; the container
            // itself has none and reports False.
            pRet = m_pParent;
            if (m_pParent != null)
                return GResult.Ok;
            return GResult.False;
        }
        public GResult GetTagBool(string pTag, out bool pRet)
        {
            // Any nonzero integer is true; when the tag is missing or not a number, pRet stays
            // false and that result is returned.
            GResult res;

            pRet = false;
            if ((res = GetTagInt(pTag, out int val, 0)) == GResult.Ok)
                pRet = val != 0;

            return res;
        }
        public GResult GetTagInt(string pTag, out int pRet, int def = 0)
        {
            // def is kept only when no node exists on the path, because once one is found
            // GetIntValue resets pRet to 0 before parsing; "<n>x</n>" with def 7 gives 0 and
            // False.
            GResult res;

            pRet = def;
            if ((res = Find(pTag, out GXmlNode pNode)) == GResult.Ok)
                res = pNode.GetIntValue(out pRet);

            return res;
        }
        public GResult GetTagString(string pTag, out string pRet)
        {
            GResult res;

            pRet = null;
            if ((res = Find(pTag, out GXmlNode pNode)) == GResult.Ok)
                res = pNode.GetValue(out pRet);
            return res;
        }
        public GResult GetValue(out string pRet)
        {
            // A null value, as on a self-closing or newly added element, gives False, while an
            // empty string gives Ok.
            pRet = m_pValue;
            if (m_pValue != null)
                return GResult.Ok;
            return GResult.False;
        }
        public GResult SetAttribute(string pTag, string pValue)
        {
            return m_attributes.AddAttribute(pTag, pValue);
        }
        public GResult GetTag(out string pRet)
        {
            // The untagged container held by GXml reports False here.
            pRet = m_pTag;
            if (m_pTag == null)
                return GResult.False;
            return GResult.Ok;
        }
    }
    /// <summary>
    /// Pairs the untagged container with the stream being read during a load; nodes pull characters
    /// through GetChar and UngetChar, so one GXml reads from one stream at a time.
    /// </summary>
    public class GXml
    {
        /// <summary>
        /// The untagged container, not the document element; GetRoot returns its first child.
        /// </summary>
        GXmlNode m_pRoot;
        GStream m_pFile;
        GStream m_pErrStream;
        int m_lineCount;
        static public GXml m_pXml;

        public GXml()
        {
            m_pRoot = new GXmlNode(null, null, null);
            m_pErrStream = null;
            m_lineCount = 1;
        }

        public GResult LoadFromStream(GStream pFile, GStream pErrStream = null)
        {
            // Drops the container's previous children and parses the whole stream into it, with
            // pFile kept in m_pFile for the GetChar calls made during Read. Top-level text and
            // declarations are accepted, but a closing tag at the top level fails.
            if (m_pRoot == null)
                return GResult.NoObject;
            m_pRoot.Clear();
            m_pFile = pFile;
            m_pErrStream = pErrStream;
            return m_pRoot.Read(this);
        }
        public GResult LoadFromFile(string pPath, bool encrypt = false, GStream pErrStream = null)
        {
            // The static m_pXml is pointed at this instance before loading.
            m_pXml = this;

            GResult res;
            // Opened in "r" mode with encrypt handed to CreateStreamFromFile; the stream is closed
            // whether or not parsing succeeds, and the close result is not returned.
            if ((res = GStream.CreateStreamFromFile(pPath, "r", out GStream pFile, encrypt)) == GResult.Ok)
            {
                res = LoadFromStream(pFile, pErrStream);
                pFile.Close();
            }
            return res;
        }
        public void UngetChar(int ch)
        {
            m_pFile.UngetChar(ch);
        }
        public GResult GetChar(out int pRet)
        {
            GResult res = m_pFile.GetChar(out pRet);
            if (pRet == '\n')
                m_lineCount++;
            return res;
        }
        public GResult GetRoot(out GXmlNode pRet)
        {
            // Returns the first top-level element, creating one named "Root" when the container is
            // empty; after a load with several top-level elements, the others are not returned
            // here.
            pRet = null;
            if (m_pRoot == null)
                return GResult.NoObject;
            if (m_pRoot.m_nodes.Count == 0)
            {
                GResult res;
                if ((res = m_pRoot.AddTag("Root", out GXmlNode pNode)) != GResult.Ok)
                    return res;
            }
            pRet = m_pRoot.m_nodes[0];
            return GResult.Ok;
        }
        public GResult SaveToStream(GStream pFile)
        {
            // Level -1 makes the untagged container write nothing itself and puts top-level
            // elements at column 0; no XML declaration is written, and text stored on the
            // container is not output.
            if (m_pRoot == null)
                return GResult.NoObject;
            return m_pRoot.Write(pFile, -1);
        }
        public GResult SaveToFile(string pPath, bool encrypt = false)
        {
            GResult res = GResult.Fail;

            // Opened in "w" mode; when opening fails, that result is returned and nothing is
            // written.
            if ((res = GStream.CreateStreamFromFile(pPath, "w", out GStream pFile, encrypt)) == GResult.Ok)
            {
                res = SaveToStream(pFile);
                // Closed even when writing failed partway, leaving a partial file. An encrypted file
                // is written only here, so a failed Close fails the save.
                GResult closed = pFile.Close();
                if (res == GResult.Ok)
                    res = closed;
            }
            return res;
        }
        public GResult LogError(string msg)
        {
            return GResult.Ok;
        }

    }
}
