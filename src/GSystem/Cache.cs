/*
 * Keeps one shared list of windows, each stored under a template string and a window type.
 * AddWindow appends to the list, FindWindow scans it in insertion order for the first entry that
 * matches, and Clear empties it.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GSystem
{
    class GWindowCacheItem
    {
        public GWindowCacheItem(string pTemplate, GWindowType type, GWindow pWindow)
        {
            m_pTemplate = pTemplate;
            m_pWindow = pWindow;
            m_type = type;
        }
        public string m_pTemplate;
        public GWindow? m_pWindow;
        public GWindowType  m_type;
    }

    class GWindowCache
    {
        /// <summary>
        /// Duplicates are not checked, so if the same template and type are added twice, FindWindow
        /// returns the earlier window.
        /// </summary>
        public static void AddWindow(string pTemplate, GWindowType type, GWindow pWindow)
        {
            m_cache?.Add(new GWindowCacheItem(pTemplate, type, pWindow));
        }
        public static GWindow? FindWindow(string pTemplate, GWindowType type)
        {
            if (m_cache is not null)
            {
                foreach (var win in m_cache)
                {
                    // An entry matches only when CompareStrings returns 0 and the types are equal.
                    if (GSystem.CompareStrings(pTemplate, win.m_pTemplate) == 0 && type == win.m_type)
                    {
                        return win.m_pWindow;
                    }
                }
            }
            return null;
        }
        public static void Clear()
        {
            m_cache?.Clear();
        }

        private static List<GWindowCacheItem>? m_cache= new List<GWindowCacheItem>();
    }
}
