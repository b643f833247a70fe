/*
 * Reads puzzle animation settings from GConfig sections into two holders.
 * GPuzzleCardSetAnimationInfo keeps a card set's background and foreground image paths, resolved
 * against an optional base path, plus the ordered list of image names found under ImageOrder/Item.
 * GPuzzleAnimationInfo keeps one puzzle's image name, rectangle, sizes, positions, scale, angle
 * and inactive flag. It loads its image only when first requested and caches it for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GSystem;

namespace Game
{
    /// <summary>
    /// Image settings for a whole card set. Both getters return an empty string instead of null
    /// when a tag was missing.
    /// </summary>
    class GPuzzleCardSetAnimationInfo
    {
        private string m_pBackgroundImage;
        private string m_pForegroundImage;
        private List <string> m_imageOrder = new List <string> ();

        void Clear()
        {
            m_pBackgroundImage = null;
            m_pForegroundImage = null;
            m_imageOrder.Clear();
        }
        public string GetForegroundImage() { if (m_pForegroundImage != null) return m_pForegroundImage; return ""; }
        public string GetBackgroundImage() { if (m_pBackgroundImage != null) return m_pBackgroundImage; return ""; }

        /// <summary>
        /// Leaves pRet null when the tag is absent, which is why the getters fall back to an empty
        /// string. With a base path the value is resolved through GetPathForFile; otherwise it is
        /// used as written.
        /// </summary>
        void GetImagePathFromConfig(GConfig pConfig, string pImagePath, string pTag, out string pRet)
        {
            pRet = null;
            string pPath;
            if (pConfig.GetString(pTag, out pPath) == GResult.Ok)
            {
                if (pImagePath != null)
                {
                    pRet = GSystem.GSystem.GetPathForFile(pImagePath, pPath);
                }
                else
                    pRet = pPath;
            }
        }

        /// <summary>
        /// A null config returns early and keeps the previous values. Otherwise everything is
        /// cleared first, so a reload never appends to an old image order.
        /// </summary>
        public void LoadFromXmlNode(GConfig pAnimationConfig, string pImagePath)
        {
            if (pAnimationConfig != null)
            {
                Clear();

                GetImagePathFromConfig(pAnimationConfig, pImagePath, "backgroundImage", out m_pBackgroundImage);
                GetImagePathFromConfig(pAnimationConfig, pImagePath, "foregroundImage", out m_pForegroundImage);

                GConfig order;
                pAnimationConfig.GetSection("ImageOrder", out order);
                if (order != null)
                {
                    GConfig pItem;
                    order.GetSection("Item", out pItem);

                    // Walks the sibling Item sections in document order. Items whose node or value
                    // is null are skipped, so the list can hold fewer names than there are items.
                    while (pItem != null)
                    {
                        GXmlNode pNode;
                        pItem.GetXmlNode(out pNode);
                        if (pNode != null)
                        {
                            string pName;
                            pNode.GetValue(out pName);
                            if (pName != null)
                            {
                                m_imageOrder.Add(pName);
                            }
                        }
                        
                        pItem.NextSection(out pItem, true);
                    }
                }

            }
        }
        public int GetImageOrderCount()
        {
            return m_imageOrder.Count;
        }
        /// <summary>
        /// Out-of-range indexes return an empty string rather than throwing.
        /// </summary>
        public string GetImageOrderByIndex(int index)
        {
            if (index >= 0 && index < m_imageOrder.Count)
                return m_imageOrder[index];
            return "";
        }

    }

    /// <summary>
    /// Settings for one puzzle's animation, filled by LoadFromXmlNode and handed to GPuzzleInfo by
    /// GriddlerPuzzle.CreatePuzzleInfo.
    /// </summary>
    class GPuzzleAnimationInfo
    {
        string m_pImageName;
        public GPoint m_finalPosition;
        public GPoint m_orgPosition;
        GImage m_pImg;
        GRectF m_rect;
        GSize m_initialSize;
        float m_endScale;
        int m_angle;
        bool m_inactive;


        /// <summary>
        /// Dropping the cached image makes the next GetImg call load the image named by the newly
        /// read config.
        /// </summary>
        void Clear()
        {
            if (m_pImg != null)
            {
                m_pImg = null;
            }
            m_pImageName = null;
        }

        public GPuzzleAnimationInfo()
        {
            m_inactive = false;
            m_pImageName = null;
            m_pImg = null;
            m_angle = 0;
        }
        public void LoadFromXmlNode(GConfig pAnimationConfig)
        {
            if (pAnimationConfig != null)
            {
                Clear();

                pAnimationConfig.GetString("Image", out m_pImageName);
                pAnimationConfig.GetRectF("picRect", out m_rect);
                pAnimationConfig.GetSize("initialSize", out m_initialSize);
                pAnimationConfig.GetPoint("finalPosition", out m_finalPosition);
                pAnimationConfig.GetFloat("endScale", out m_endScale, 0);
                pAnimationConfig.GetInt("angle", out m_angle, 0);
                pAnimationConfig.GetBool("Inactive", out m_inactive, false);

                // The original position starts out equal to the loaded final position.
                m_orgPosition = m_finalPosition;
            }
        }
        /// <summary>
        /// Always reports Ok; the result is the image name resolved against pImagePath.
        /// </summary>
        public GResult GetImgPath(string pImagePath, out string pRet)
        {
			pRet = GSystem.GSystem.GetPathForFile (pImagePath, m_pImageName);
			return GResult.Ok;
        }
        /// <summary>
        /// Once an image is cached it is returned on every later call, whatever pImagePath is
        /// passed. With no image name the result stays null.
        /// </summary>
        public GImage GetImg(string pImagePath)
        {
            if (m_pImg == null && m_pImageName != null)
            {
                if (pImagePath != null)
                {
                    string pPath;
                    if (GetImgPath(pImagePath, out pPath) == GResult.Ok)
                    {
                        // Files resolved against a base path are loaded with a 500 by 500 size
                        // argument; bare names get a null size.
                        GSize pSize = new GSize(500, 500);
                        GImage.CreateFromFile(pPath, out m_pImg, 0, pSize);
                    }
                }
                else
                {
                    GImage.CreateFromFile(m_pImageName, out m_pImg, 0, null);
                }
            }
            return m_pImg;
        }
        public GRectF GetPicRect()
        {
            return m_rect;
        }
        public GSize GetInitialSize() { return m_initialSize;}
        public int GetAngle() { return m_angle; }
        public GPoint GetFinalPosition() { return m_finalPosition; }
        public GPoint GetOrgPosition() { return m_orgPosition; }
        public float GetEndScale() { return m_endScale; }
        public bool IsInactive() { return m_inactive; }

    }
}
