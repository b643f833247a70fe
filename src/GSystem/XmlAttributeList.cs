/*
 * Holds the attributes of one XML node as an ordered list with unique tags. FindAttribute looks up
 * a tag using GSystem.CompareStrings, AddAttribute uses that lookup to update in place or append,
 * and Clone copies the list element by element.
 */
using System.Collections.Generic;


namespace GSystem
{
    internal class XmlAttributeList : List<XmlAttribute>
    {
        /// <summary>
        /// Linear scan returning the first attribute whose tag compares equal; on no match it
        /// returns GResult.False with null.
        /// </summary>
        public GResult FindAttribute(string pTag, out XmlAttribute pRet)
        {
            foreach (XmlAttribute x in this)
            {
                if (GSystem.CompareStrings(pTag, x.m_pTag) == 0)
                {
                    pRet = x;
                    return GResult.Ok;
                }
            }
            pRet = null;
            return GResult.False;
        }
        /// <summary>
        /// An existing attribute is updated in place. A new one is appended only if SetValue
        /// succeeds, so a failed value never adds an entry.
        /// </summary>
        public GResult AddAttribute(string pTag, string pValue)
        {
            XmlAttribute pAttr;
            GResult r = FindAttribute(pTag, out pAttr);
            if (r != GResult.Ok)
            {
                pAttr = new XmlAttribute(pTag);
            }
            r = pAttr.SetValue(pValue);
            if (r == GResult.Ok && !Contains(pAttr))
            {
                this.Add(pAttr);
            }
            return r;
        }
        /// <summary>
        /// Replaces pDst's contents; attributes that fail to clone are skipped, and the result is
        /// always Ok.
        /// </summary>
        public GResult Clone(XmlAttributeList pDst)
        {
            pDst.Clear();
            foreach (XmlAttribute x in this)
            {
                XmlAttribute pNew;
                if (x.Clone(out pNew) == GResult.Ok)
                {
                    pDst.Add(pNew);
                }
            }
            return GResult.Ok;
        }
    }
}
