/*
 * Android-side device helpers: screen density in dots per inch read from the current activity, the
 * namespace root that embedded resource names start with, and a skin-path mapper. The program,
 * data, skin-data and existence queries here set their outputs to null or zero and report Fail.
 */
using System;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Hardware;
using System.Runtime.InteropServices;
using System.IO;

using GSystem;
using Plugin.SimpleAudioPlayer;
using Plugin.CurrentActivity;

namespace GSystem
{
    public class GDevice
    {
        /// <summary>
        /// Density is a scale over the 160 dpi baseline, so 2.0 gives 320; the cast drops any
        /// fraction.
        /// </summary>
        static public int GetDensity()
        {
            Android.Util.DisplayMetrics metrics = CrossCurrentActivity.Current.Activity.ApplicationContext.Resources.DisplayMetrics;
            return (int)(metrics.Density * 160f);
        }
        /// <summary>
        /// GSystem.GetSkinPath puts this string first when it builds manifest resource names.
        /// </summary>
        static public string GetResourcePath()
        {
            //  Return the root of the resource tree
            return @"GApp.Droid";
        }

        static public GResult GetProgramPath(string file, out string pRet)
        {
            pRet = null;
            return GResult.Fail;
        }
        static public GResult GetDataPath(string file, out string pRet)
        {
            pRet = null;
            return GResult.Fail;
        }
        static public GResult GetDataPath(string file, out string pRet, out int pIdx)
        {
            pRet = null; pIdx = 0;
            return GResult.Fail;
        }
        static public GResult GetDataSkin(string file, out string pRet)
        {
            pRet = null;
            return GResult.Fail;
        }
        static public GResult FileExistsAbsolute(string file)
        {
            return GResult.Fail;
        }
        /// <summary>
        /// Flattens a relative path into a lowercase name with a skin_ prefix, e.g.
        /// "Buttons/OK.png" becomes "skin_buttons_ok.png"; only '/' is replaced, so dots and other
        /// characters stay.
        /// </summary>
        private static string ConvertResourcePath(string pSrc)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("skin_");

            for (int i = 0; i < pSrc.Length; ++i)
            {
                char c = pSrc[i];
                if (c == '/')
                {
                    c = '_';
                }
                sb.Append(char.ToLower(c));
            }

            return sb.ToString();
        }

        static public GResult GetSkinPath(string pSrc, out string pRet, out GSystem.PathType pType)
        {
            // The extension is the text after the last dot; with no dot the whole string is
            // compared, so it matches neither png nor jpg.
            string[] splits = pSrc.Split('.');
            string ext = splits[splits.Length - 1];

            if (GSystem.CompareStrings(ext, "png") == 0
            || GSystem.CompareStrings(ext, "jpg") == 0)
            {
                pType = GSystem.PathType.Path;
                pRet = ConvertResourcePath(pSrc);
            }
            else
            {
                pType = GSystem.PathType.Path;
                // Both branches report PathType.Path; only images are flattened, while other files
                // keep their folders under the a:skin/ prefix.
                pRet = string.Format(@"a:skin/{0}", pSrc);
            }
            return GResult.Ok;
        }

    }
    internal class GSystemxxx : GSystem
    {
    }
}
