using System;
using System.Text;

namespace GSystem
{
    /// <summary>
    /// Settings object over one section of an XML document. Child sections share the same document
    /// and parent chain; only the root object (no parent) owns the path, stream and dirty flag, so
    /// saves and dirty marks are always forwarded up to it.
    /// </summary>
    public class GConfig
    {
        private bool m_dirty;
        private GXml m_pXml;
        private GXmlNode m_pRoot;       /* Root of this section */
        private GConfig m_pParent;
        private string m_pPath;
        private GStream m_pStream;
        /// <summary>
        /// Position of this section among siblings with the same tag under its parent; -1 for a
        /// root object. NextSection starts searching from m_idx + 1 and DeleteSection with no tag
        /// deletes the node at this index.
        /// </summary>
        private int m_idx;

        // Not exposed to public

        private GConfig(GConfig pParent, GXml pXml = null, GXmlNode pRoot = null, int idx = -1)
        {
            m_pXml = pXml;
            m_pRoot = pRoot;
            m_pParent = pParent;
            m_dirty = false;
            m_pPath = null;
            m_pStream = null;
            m_idx = idx;
        }

        private GResult LoadFromString(string str)
        {
            GResult res;
            GStream pStream = new GStream(str);
            m_pXml = new GXml();
            // LoadFromStream replaces m_pXml again, so the document created on the line above is
            // discarded.
            res = LoadFromStream(pStream);
            // The stream is closed here even though LoadFromStream keeps a reference to it, so a
            // later Save on a config built from a string reaches a closed stream unless a path is
            // given.
            pStream.Close();
            return res;
        }

        private GResult LoadFromStream(GStream pStream)
        {
            GResult res;
            m_pXml = new GXml();
            // The return value of the stream load is ignored; success is judged only by whether a
            // root node can be obtained.
            m_pXml.LoadFromStream(pStream, null);
            if ((res = m_pXml.GetRoot(out m_pRoot)) == GResult.Ok)
            {
                // The stream is kept only on success so that Save can truncate it and write the
                // document back in place.
                m_pStream = pStream;
                m_dirty = false;
            }
            return res;
        }

        private GResult Load(string pPath, bool mustExist, bool encrypt = false)
        {
            /* Load the file; if it doesn't have to exist, start with
             * an empty data base that is marked as modified
             */

            GResult res;
            // A missing or unreadable file, when allowed, leaves an empty document marked dirty so
            // the next Save creates the file even if nothing was written.
            bool dirty = false;
            m_pPath = pPath;
            m_pXml = new GXml();

            // A null path gives an empty in-memory document with no file behind it; Save then
            // returns Fail unless a path is passed.
            if (pPath != null)
            {
                if ((res = m_pXml.LoadFromFile(pPath, encrypt)) != GResult.Ok)
                {
                    if (mustExist)
                        return (res);
                    dirty = true;
                }
            }
            if ((res = m_pXml.GetRoot(out m_pRoot)) == GResult.Ok)
            {
                m_dirty = dirty;
            }
            return (res);
        }

        /// <summary>
        /// Dirty state lives only on the root object, because Save on any child forwards to the
        /// root.
        /// </summary>
        private void SetDirty()
        {
            if (m_pParent != null)
                m_pParent.SetDirty();
            else
                m_dirty = true;
        }
        /// <summary>
        /// With add false the tag is found or created and its value replaced; with add true a new
        /// sibling tag is always appended, which is how repeated entries are built.
        /// </summary>
        public GResult WriteString(string pTag, string pString, bool add = false)
        {
            /* Write a string at this level
             */

            GResult res;

            if (m_pRoot == null)
                return (GResult.NoObject);

            if (add)
            {
                res = m_pRoot.AddTag(pTag, pString);
            }
            else
            {
                GXmlNode pNode;
                if ((res = m_pRoot.Find(pTag, out pNode, null, true)) == GResult.Ok)
                {
                    res = pNode.SetValue(pString);
                }
            }
            // Marked dirty even when the find or add failed, so a failed write can still cause the
            // file to be rewritten on Save.
            SetDirty();
            return (res);
        }

        private GResult CopySection(string pTag, GConfig pDest)
        {
            /* Copy a section from here (source) to another
             * config file (pDest)
             */

            GResult res;
            int idx = 0;
            GXmlNode pNodeDest;

            if (m_pRoot == null || pDest.m_pRoot == null)
                return (GResult.NoObject);

            // With a tag, only the first matching child is copied; with a null tag the whole
            // section is copied into the destination root.
            if (pTag != null)
            {
                GXmlNode pNodeSource;
                if ((res = m_pRoot.Find(pTag, out pNodeSource, null, false, ref idx)) == GResult.Ok)
                {
                    res = pDest.m_pRoot.AddNode(pNodeSource, true);
                }
            }
            else
            {
                res = pDest.m_pRoot.AddNode(m_pRoot, true);
            }
            pDest.SetDirty();
            return (res);
        }
        public GResult Save(string pPath = null, bool encrypt = false)
        {
            /* Save data base to a stream if modified
             */

            GResult res = GResult.Ok;

            // Child sections never save themselves; the request goes to the root, which holds the
            // path, stream and dirty flag.
            if (m_pParent != null)
            {
                res = m_pParent.Save(pPath, encrypt);
            }
            else
            {
                // Giving a path switches the root to file mode for good: any kept stream is closed
                // and dropped, and later saves without a path go to this file.
                if (pPath != null)
                {
                    /* If we specify a file name when we save, close
                     * any open stream
                     */
                    if (m_pStream != null)
                    {
                        m_pStream.Close();
                        m_pStream = null;
                    }
                    /* Change the path for future loads */
                    m_pPath = pPath;
                }
                /* Save file if modified */
                if (m_dirty || pPath != null)
                {
                    // A path takes precedence over a kept stream; stream saves happen only for
                    // configs that were loaded from a stream and never given a path.
                    if (m_pPath != null)
                    {
                        res = m_pXml.SaveToFile(m_pPath, encrypt);
                    }
                    else if (m_pStream != null)
                    {
                        // Encryption is only supported for file saves; asking for it on a
                        // stream-backed config throws.
                        if (encrypt)
                            throw new NotSupportedException();
                        /* Free up the stream and write our data from the
                         * beginning of the file
                         */
                        if ((res = m_pStream.Truncate()) == GResult.Ok)
                        {
                            /* Re/create the data in the stream */
                            res = m_pXml.SaveToStream(m_pStream);
                        }
                    }
                    else
                        res = GResult.Fail;
                }
            }
            return (res);
        }

        private GResult SaveToStream(GStream pStream)
        {
            GResult res = GResult.Ok;

            if (m_pParent != null)
            {
                res = m_pParent.SaveToStream(pStream);
            }
            else
            {
                /* Re/create the data in the stream */
                res = m_pXml.SaveToStream(pStream);
            }
            return (res);
        }

        /// <summary>
        /// Moves this object itself onto the next sibling with the same tag instead of returning a
        /// new object.
        /// </summary>
        public GResult NextSection()
        {
            /* Move to the next section - back compatibility function */
            return (NextSection(out GConfig pConfig, false));
        }

        /// <summary>
        /// With ret true a new object is returned and this one is left where it is; with ret false
        /// this object is moved and nothing is returned.
        /// </summary>
        public GResult NextSection(out GConfig pRet, bool ret = true)
        {
            /* Create a new GConfig object that points
             * at the next sibling of this one
             */

            GResult res;
            // Searches siblings with the same tag starting after the current one, so iterating
            // from index 0 visits each repeated section once.
            int newIdx = m_idx + 1;
            GXmlNode pNew = null;
            pRet = null;

            if (m_pRoot == null)
                return (GResult.NoObject);

            if ((res = m_pRoot.GetTag(out string pTag)) == GResult.Ok)
            {
                if ((res = m_pRoot.GetParent(out GXmlNode pParent)) == GResult.Ok)
                {
                    /* Find the tag we want */
                    res = pParent.Find(pTag, out pNew, null, false, ref newIdx);
                }
                if (res == GResult.Ok)
                {
                    if (ret)
                    {
                        // The new object gets this object's parent, not this object, because it is
                        // a sibling at the same level.
                        pRet = new GConfig(m_pParent, m_pXml, pNew, newIdx);
                    }
                    else
                    {
                        m_pRoot = pNew;
                        m_idx = newIdx;
                    }
                    res = GResult.Ok;
                }
            }
            return (res);
        }
        public GResult GetSection(string pTag, string pValue = null, bool create = true)
        {
            /* Back compatible section */
            return (GetSection(pTag, out GConfig pConfig, pValue, create, false));
        }
        /// <summary>
        /// With create true a missing section is added, so a lookup can change the document; the
        /// dirty mark below covers that case even when the section already existed.
        /// </summary>
        public GResult GetSection(string pTag, out GConfig pRet, string pValue = null, bool create = true, bool ret = true)
        {
            /* Set ret to true if we want to return a GConfig object, otherwise
             * we assume that this object becomes the next section
             */

            GResult res;
            // Find is given idx 0 so the first matching child is used, and the index it reports is
            // kept for later NextSection and DeleteSection calls.
            int idx = 0;
            pRet = null;

            if (m_pRoot == null)
                return GResult.NoObject;

            if ((res = m_pRoot.Find(pTag, out GXmlNode pNode, pValue, create, ref idx)) == GResult.Ok)
            {
                SetDirty();
                if (ret)
                {
                    pRet = new GConfig(this, m_pXml, pNode, idx);
                }
                else
                {
                    // With ret false this object moves down into the section for good and takes
                    // its index, so later sibling walks and deletes start from it.
                    m_pRoot = pNode;
                    m_idx = idx;
                }
                return GResult.Ok;
            }
            return res;
        }
        public GResult GetString(string pTag, out string pRet, string pDefault = null)
        {
            /* Return a string from the config file */

            GResult res;
            string pRetString = null;
            pRet = null;

            if (m_pRoot == null)
                return GResult.NoObject;

            // A null tag reads the value of this section's own node instead of a child.
            if (pTag == null)
            {
                /* return our string */
                return m_pRoot.GetValue(out pRet);
            }

            // Find here uses its default arguments, which are not shown; unlike GetSection this
            // call passes no create flag.
            if ((res = m_pRoot.Find(pTag, out GXmlNode pNode)) == GResult.Ok)
            {
                res = pNode.GetValue(out pRetString);
            }

            /* Return default string if we have one and we didn't get a value */

            if ((pRetString == null || pRetString.Length == 0) && pDefault != null)
                pRetString = pDefault;

            // An empty value counts as missing only when a default is given; with no default an
            // empty string is still returned as Ok.
            pRet = pRetString;
            return pRetString != null ? GResult.Ok : GResult.Fail;
        }


        /// <summary>
        /// Colors are stored as four comma-separated floats in red, green, blue, alpha order,
        /// matching WriteColor, for example "1,0.5,0,1".
        /// </summary>
        public GResult GetColor(string pTag, out GColor pRet, GColor pDef = null)
        {
            /* Get a color for this name */

            pRet = pDef;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                float[] pnts = GSystem.ParseFloat(str, 4);
                if (pnts != null)
                {
                    pRet = new GColor(pnts[0], pnts[1], pnts[2], pnts[3]);
                }
            }
            // Only reached when pDef is null, since pRet starts as pDef; the copy is never made.
            if (pRet == null && pDef != null)
                pRet = new GColor(pDef);
            return pRet != null ? GResult.Ok : GResult.False;
        }

        public GResult GetBool(string pTag, out bool pRet, bool def = false)
        {
            GResult res;

            // Any integer other than 0 reads as true, so "1", "2" and "-1" all give true. On a
            // parse failure the returned result is False and the default is used.
            if ((res = GetInt(pTag, out int value)) == GResult.Ok)
            {
                /* If we found a config string then use the value */
                pRet = (value != 0);
            }
            else
            {
                /* Use the default value */
                pRet = def;
            }
            return res;
        }
        /// <summary>
        /// Values starting with "0x" are read as hex, for example "0x1F" gives 31; anything else is
        /// parsed as decimal using the current culture.
        /// </summary>
        public GResult GetInt(string pTag, out int pRet, int def = 0)
        {
            /* Get an integer value from the config file */

            GResult res;
            // A missing tag leaves the default in pRet, but TryParse overwrites pRet with 0 on a
            // parse failure, so a malformed value gives 0 rather than the default.
            pRet = def;

            if ((res = GetString(pTag, out string pStr)) != GResult.Ok)
                return res;

            /* Convert to int */
            if (GSystem.CompareStrings("0x", pStr, 2) != 0)
            {
                /* No 0x at the start, so convert as decimal */
                if (!int.TryParse(pStr, out pRet))
                    return GResult.False;
            }
            else
            {
                /* Convert without the 0x at the start */
                if (!int.TryParse(pStr.Substring(2),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out pRet))
                    return GResult.False;
            }
            return GResult.Ok;
        }
        public GResult GetLong(string pTag, out long pRet, long def = 0)
        {
            /* Get an integer value from the config file */

            GResult res;
            pRet = def;

            if ((res = GetString(pTag, out string pStr)) != GResult.Ok)
                return res;
            if (!long.TryParse(pStr, out pRet))
                return GResult.False;
            return GResult.Ok;
        }
        /// <summary>
        /// The first element is the count, so "3,5,100,33" gives {5,100,33}. Extra values past the
        /// count are ignored, and a count larger than the number of values gives null.
        /// </summary>
        public int[] GetIntList(string pTag)
        {
            /* Get a list of integer like "3,5,100,33" where 3 is the first
             * numeric representation of how many elements are in the list.
             * Return an array of int
             */

            if (GetString(pTag, out string pStr) == GResult.Ok)
            {
                string[] pList = pStr.Split(',');

                // A negative count makes the array allocation throw.
                if (pList.Length > 0 && int.TryParse(pList[0], out int count))
                {
                    if (count < pList.Length)
                    {
                        int i;
                        int[] pRetList = new int[count];
                        for (i = 1; i <= count; i++)
                        {
                            if (!int.TryParse(pList[i], out pRetList[i - 1]))
                            {
                                return null;
                            }
                        }
                        return pRetList;
                    }
                }
            }
            return (null);
        }

        public GResult GetDouble(string pTag, out double pRet, double def = 0)
        {
            /* Get a double */

            GResult res;
            // Same as GetInt: a parse failure replaces the default with 0. double.TryParse uses
            // the current culture, so a decimal point may not parse under a comma-decimal locale.
            pRet = def;

            if ((res = GetString(pTag, out string pStr)) != GResult.Ok)
                return res;
            if (!double.TryParse(pStr, out pRet))
                return GResult.False;
            return GResult.Ok;
        }

        public GResult GetFloat(string pTag, out float pRet, float def = 0)
        {
            /* Get a float */

            GResult res;
            pRet = def;

            if ((res = GetString(pTag, out string pStr)) != GResult.Ok)
                return res;
            if (!float.TryParse(pStr, out pRet))
                return GResult.False;
            return GResult.Ok;
        }

        /// <summary>
        /// Rectangles are four comma-separated integers x,y,width,height, matching WriteRect; a
        /// parse failure keeps the copied default.
        /// </summary>
        public GResult GetRect(string pTag, out GRect pRet, GRect pDef = null)
        {
            /* Get a rectangle for this name */

            if (pDef != null)
                pRet = new GRect(pDef);
            else
                pRet = null;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                int[] pnts = GSystem.ParseInt(str, 4);
                if (pnts != null)
                {
                    pRet = new GRect(pnts[0], pnts[1], pnts[2], pnts[3]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        public GResult GetPoint(string pTag, out GPoint pRet, GPoint pDef = null)
        {
            /* Get a point for this name */

            pRet = pDef;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                int[] pnts = GSystem.ParseInt(str, 2);
                if (pnts != null)
                {
                    pRet = new GPoint(pnts[0], pnts[1]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        private GResult GetPointF(string pTag, out GPointF pRet, GPointF pDef = null)
        {
            /* Get a point for this name */

            if (pDef != null)
                pRet = new GPointF(pDef);
            else
                pRet = null;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                float[] pnts = GSystem.ParseFloat(str, 2);
                if (pnts != null)
                {
                    pRet = new GPointF(pnts[0], pnts[1]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        public GResult GetSize(string pTag, out GSize pRet, GSize pDef = null)
        {
            /* Get a Size for this name */

            if (pDef != null)
                pRet = new GSize(pDef);
            else
                pRet = null;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                int[] pnts = GSystem.ParseInt(str, 2);
                if (pnts != null)
                {
                    pRet = new GSize(pnts[0], pnts[1]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        private GResult GetSizeF(string pTag, out GSizeF pRet, GSizeF pDef = null)
        {
            /* Get a Size for this name */

            if (pDef != null)
                pRet = new GSizeF(pDef);
            else
                pRet = null;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                float[] pnts = GSystem.ParseFloat(str, 2);
                if (pnts != null)
                {
                    pRet = new GSizeF(pnts[0], pnts[1]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        private GResult GetGuid(string pTag, out Guid pRet)
        {
            /* Get a guid string */

            GResult res;
            pRet = Guid.Empty;

            // A missing tag returns GetString's result; only a value that is present but not a
            // valid GUID gives Fail.
            if (((res = GetString(pTag, out string str)) == GResult.Ok) && (!Guid.TryParse(str, out pRet)))
            {
                return GResult.Fail;
            }
            return res;
        }

        public GResult GetRectF(string pTag, out GRectF pRet, GRectF pDef = null)
        {
            /* Get a rectangle for this name */

            if (pDef != null)
                pRet = new GRectF(pDef);
            else
                pRet = null;

            if (GetString(pTag, out string str) == GResult.Ok)
            {
                float[] pnts = GSystem.ParseFloat(str, 4);
                if (pnts != null)
                {
                    pRet = new GRectF(pnts[0], pnts[1], pnts[2], pnts[3]);
                }
            }
            return pRet != null ? GResult.Ok : GResult.Fail;
        }

        private GResult WriteGuid(string pTag, Guid guid)
        {
            return WriteString(pTag, guid.ToString(), false);
        }


        public GResult WriteInt(string pTag, int value, bool add = false)
        {
            /* Write a number to a config file as a string */

            return WriteString(pTag, value.ToString(), add);
        }

        public GResult WriteBool(string pTag, bool value, bool add = false)
        {
            /* Write a number to a config file as a string */

            return WriteString(pTag, (value) ? "1" : "0", add);
        }

        /// <summary>
        /// Writes the count first so GetIntList can read it back, for example {5,100,33} becomes
        /// "3,5,100,33". pList must not be null.
        /// </summary>
        public GResult WriteIntList(string pTag, int[] pList, bool add = false)
        {
            /* Write a list of ints separated by commas, the first value is
             * the number of items in the list
             */
            StringBuilder str = new StringBuilder();

            str.Append(pList.Length.ToString());
            for (int i = 0; i < pList.Length; i++)
            {
                str.Append(string.Format(",{0}", pList[i]));
            }

            return WriteString(pTag, str.ToString(), add);
        }

        public GResult WriteLong(string pTag, long value, bool add = false)
        {
            /* Write a number to a config file as a string */

            return WriteString(pTag, value.ToString(), add);
        }

        private GResult WriteColor(string pTag, GColor color, bool add)
        {
            /* Write a string formated as RGBA */

            string pStr = string.Format("{0:0.###},{1:0.###},{2:0.###},{3:0.###}",
                color.m_red, color.m_green, color.m_blue, color.m_alpha);
            return WriteString(pTag, pStr, add);
        }

        private GResult WriteDouble(string pTag, double value)
        {
            /* Write a double to a config file as a string */

            return WriteString(pTag, value.ToString());
        }

        private GResult WriteRect(string pTag, GRect rect, bool add = false)
        {
            /* Write a rectangle as four numbers separated by commas */

            string strRect = string.Format("{0},{1},{2},{3}", rect.m_x, rect.m_y, rect.m_width, rect.m_height);
            return WriteString(pTag, strRect, add);
        }

        private GResult WriteRectF(string pTag, GRectF rect)
        {
            /* Write a rectangle as four numbers separated by commas */

            string strRect = string.Format("{0},{1},{2},{3}", rect.m_x, rect.m_y, rect.m_width, rect.m_height);
            return WriteString(pTag, strRect);
        }

        private GResult WritePoint(string pTag, GPoint point, bool add)
        {
            /* Write a point as two numbers separated by a comma */
            string str = string.Format("{0},{1}", point.m_x, point.m_y);
            return WriteString(pTag, str, add);
        }

        private GResult WritePointF(string pTag, GPointF point)
        {
            /* Write a point as two numbers separated by a comma */
            string str = string.Format("{0},{1}", point.m_x, point.m_y);
            return WriteString(pTag, str);
        }

        private GResult WriteSize(string pTag, GSize size)
        {
            /* Write a Size as two numbers separated by a comma */
            string str = string.Format("{0},{1}", size.m_cx, size.m_cy);
            return WriteString(pTag, str);
        }

        private GResult WriteSizeF(string pTag, GSizeF size)
        {
            /* Write a Size as two numbers separated by a comma */
            string str = string.Format("{0},{1}", size.m_cx, size.m_cy);
            return WriteString(pTag, str);
        }

        public GResult CreateSection(string pTag, out GConfig pRet)
        {
            /* Create a subsection at this level */

            GResult res;
            int idx;
            pRet = null;
            if (m_pRoot == null)
                return GResult.NoObject;

            // AddTag always appends a new child, so calling this twice gives two sections with the
            // same tag; idx is the new node's sibling index.
            if ((res = m_pRoot.AddTag(pTag, null, out GXmlNode pTagNode, out idx)) == GResult.Ok)
            {
                pRet = new GConfig(this, m_pXml, pTagNode, idx);
            }
            return res;
        }

        public GResult AddString(string pTag, string pString)
        {
            /* Append a string to this section */

            return WriteString(pTag, pString, true);
        }

        /// <summary>
        /// With a tag, deletes the first matching child; with a null tag, deletes this section from
        /// its parent by its stored index.
        /// </summary>
        public GResult DeleteSection(string pTag)
        {
            GResult res;
            int idx = 0;

            if (pTag != null)
            {
                GXmlNode pNode;
                if ((res = m_pRoot.Find(pTag, out pNode, null, false, ref idx)) == GResult.Ok)
                {
                    if ((res = pNode.GetParent(out GXmlNode pParent)) == GResult.Ok)
                    {
                        res = pParent.DeleteNode(idx);
                    }
                }
            }
            else
            {
                if ((res = m_pRoot.GetParent(out GXmlNode pParent)) == GResult.Ok)
                {
                    // Relies on m_idx still matching this node's position; an earlier delete of a
                    // sibling can leave it pointing elsewhere.
                    res = pParent.DeleteNode(m_idx);
                }
            }
            if (res == GResult.Ok)
                SetDirty();
            return res;
        }

        public GResult GetXmlNode(out GXmlNode pRet)
        {
            pRet = m_pRoot;
            return GResult.Ok;
        }

        /// <summary>
        /// Returns null rather than a result code when the text has no root.
        /// </summary>
        public static GConfig CreateFromString(string source)
        {
            GConfig pConfig = new GConfig(null, null, null, (-1));
            if (pConfig.LoadFromString(source) != GResult.Ok)
                return null;
            return pConfig;
        }

        private static GResult CreateConfigFromStream(GStream pStream, out GConfig pRet)
        {
            GResult res;
            GConfig pConfig = new GConfig(null, null, null, (-1));
            if ((res = pConfig.LoadFromStream(pStream)) == GResult.Ok)
            {
                pRet = pConfig;
            }
            else
            {
                pRet = null;
            }
            return res;
        }

        /// <summary>
        /// With mustExist false a missing file still succeeds and gives an empty, dirty config that
        /// will be written on the next Save.
        /// </summary>
        public static GResult CreateConfig(string pPath, out GConfig pRet, bool mustExist, bool encrypt = false)
        {
            /* Create a config file settings object */

            GResult res;
            GConfig pConfig = new GConfig(null, null, null, (-1));
            if ((res = pConfig.Load(pPath, mustExist, encrypt)) == GResult.Ok)
            {
                pRet = pConfig;
            }
            else
            {
                pRet = null;
            }
            return res;
        }
    }
}
