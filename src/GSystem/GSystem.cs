/*
 * Resolves virtual paths into absolute file paths or embedded-resource names, and builds file,
 * bitmap and image loading on top of that. GetAbsolutePath picks a branch from the prefix: %data%
 * and %cache% map into the app_data folder, while %program%, %auto%, %skin% and unprefixed paths
 * search the skin list filled by AddSkinPath. Skin entries beginning r: look up manifest resources
 * in the assembly holding MainPage and yield an r:-prefixed name; d: entries look for an existing
 * file under the data folder. Loaders check that r: prefix to choose a resource stream or a file.
 * Random, clock, parsing and platform-service helpers sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

using GApp;
using Plugin.CurrentActivity;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GSystem
{
	public class GSystem
	{
		public static string szProgram = "%program%/";
		public static string szData = "%data%/";
		public static string szAuto = "%auto%/";
		public static string szCache = "%cache%/";
		public static string szSkin = "%skin%/";
		public static string szBaseUrl = "http://vendor-site.example";

		/// <summary>
		/// Searched in insertion order by GetSkinPath and the first entry that yields a match wins,
		/// so higher-priority locations must be added first.
		/// </summary>
		private static List<string> m_skinPaths = new List<string>();

		public static void PlayClickSound()
		{
			DependencyService.Get<IKeyboardClick>().KeyboardClick();
		}

		public static void DismissKeyboard()
		{
			DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
		}

		/// <summary>
		/// GetDirectoryName strips the "/dst" suffix again; for a %data% folder it lets write=true
		/// create the folder itself, since GetDataPath only creates the parent of the path it
		/// builds. Any exception, such as an existing file at a destination, makes the result
		/// false.
		/// </summary>
		public static bool ExtractFiles(string pZipFile, string pFolder)
		{
			GetAbsolutePath(pZipFile, out string pZip, false);
			GetAbsolutePath(pFolder + "/dst", out string pAbsFolder, true);
			string pDst = System.IO.Path.GetDirectoryName(pAbsFolder);
			try
			{
				System.IO.Compression.ZipFile.ExtractToDirectory(pZip, pDst);
				return true;
			}
			catch (Exception e)
			{
			}
			return false;
		}

		public static bool DeleteFolder(string pPath)
		{
			if(GetAbsolutePath(pPath, out string pAbsPath, false) == GResult.Ok)
			{
				try
				{
					Directory.Delete(pAbsPath, true);
					return true;
				}
				catch(Exception e)
				{
				}
			}
			return false;
		}

		public static bool DeleteFile(string pFile)
		{
			if (GetAbsolutePath(pFile, out string pAbsPath, false) == GResult.Ok)
			{
				try
				{
					File.Delete(pAbsPath);
					return true;
				}
				catch (Exception)
				{
				}
			}
			return false;
		}

		public static string GetAppId()
		{
			return DependencyService.Get<IPackageName>().PackageName;
		}

		private static Random m_random = new Random((int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() * 0x0ffffffffL));
		private static long m_firstTime = 0;

		public static int GRandN(int max)
		{
			return m_random.Next(max);
		}

		/// <summary>
		/// Seconds since the first call, which itself returns 0; e.g. a first call at 1000 ms and a
		/// later one at 3500 ms gives 2.5.
		/// </summary>
		public static float GetTime()
		{
			long time = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			if (m_firstTime == 0)
			{
				m_firstTime = time;
			}
			return (time - m_firstTime) / 1000.0f;
		}

		public static long GetTimeMillis()
		{
			return DateTimeOffset.Now.ToUnixTimeMilliseconds();
		}

		/// <summary>
		/// Returns the first count tokens and ignores any extra ones; too few tokens, or any token
		/// that fails to parse, gives null. For example, "1.5,2,x" with count 2 gives {1.5, 2}.
		/// Parsing uses the current culture.
		/// </summary>
		public static float[] ParseFloat(String str, int count, char sep = ',')
		{
			string[] toks = str.Split(sep);
			if (toks.Length < count)
			{
				return null;
			}
			float[] pRet = new Single[count];
			for (int i = 0; i < count; i++)
			{
				if (Single.TryParse(toks[i], out float x) == false)
				{
					return null;
				}
				pRet[i] = x;
			}
			return pRet;
		}

		/// <summary>
		/// Same rules as ParseFloat, applied to integers.
		/// </summary>
		public static int[] ParseInt(string str, int count, char sep = ',')
		{
			string[] toks = str.Split(sep);
			if (toks.Length < count)
			{
				return null;
			}
			int[] pRet = new int[count];
			for (int i = 0; i < count; i++)
			{
				if (Int32.TryParse(toks[i], out int x) == false)
				{
					return null;
				}
				pRet[i] = x;
			}
			return pRet;
		}

		public static int CompareStrings(string string1, string string2)
		{
			return String.Compare(string1, string2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Compares at most max characters of each string, so it serves as a case-insensitive
		/// prefix test when max is the prefix length.
		/// </summary>
		public static int CompareStrings(string string1, string string2, int max)
		{
			return String.Compare(string1, 0, string2, 0, max, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Program files are looked up through the skin path list, not through a separate folder.
		/// </summary>
		private static GResult GetProgramPath(string file, out string pRet)
		{
			return GetSkinPath(file, out pRet, out PathType type);
		}

		/// <summary>
		/// app_data sits beside the AppDataDirectory folder, inside that folder's parent.
		/// </summary>
		public static string GetDataFolder()
		{
			string szRet = FileSystem.AppDataDirectory;
			szRet = Directory.GetParent(szRet).FullName;
			return szRet + "/app_data";
		}

		/// <summary>
		/// With write set, the folder that will hold the file is created first; if creation fails
		/// the result is Fail, while pRet still holds the path.
		/// </summary>
		private static GResult GetDataPath(string file, out string pRet, bool write = false)
		{
			string szPackage = GetDataFolder();
			pRet = String.Format("{0}/{1}", szPackage, file);
			if (write)
			{
				string path = System.IO.Path.GetDirectoryName(pRet);
				try { Directory.CreateDirectory(path); }
				catch {
					return GResult.Fail;
				}
			}
			return GResult.Ok;
		}

		private static GResult GetDataPath(string file, out string pRet, out int pIdx)
		{
			pRet = null;
			pIdx = 0;
			return GResult.Fail;
		}
		private static GResult GetDataSkin(string file, out string pRet)
		{
			pRet = null;
			return GResult.Fail;
		}

		private static bool FileExistsAbsolute(string file)
		{
			return File.Exists(file);
		}

		public static bool FileExists(string file)
		{
			if (GetAbsolutePath(file, out string pAbsolute, false) == GResult.Ok)
			{
				return FileExistsAbsolute(pAbsolute);
			}
			return false;
		}

		/// <summary>
		/// Embedded resource names use dots where paths use slashes, e.g.
		/// "GApp.Droid.Images.buttons/ok.png" becomes "GApp.Droid.Images.buttons.ok.png".
		/// </summary>
		private static string ConvertResourcePath(string path)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < path.Length; i++)
			{
				char c = path[i];
				if (c == '/')
				{
					c = '.';
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		public static void AddSkinPath(string path)
		{
			m_skinPaths.Add(path);
		}

		public static void ClearSkinPaths()
		{
			m_skinPaths.Clear();
		}

		public enum PathType : int
		{
			Path,
			Program
		}

		private static string GetResourcePath()
		{
			return GDevice.GetResourcePath();
		}

		/// <summary>
		/// Walks the skin list, skipping entries without an r: or d: prefix. It returns Fail with a
		/// null pRet when nothing matches or the list is empty, and pType is always Path here.
		/// </summary>
		private static GResult GetSkinPath(string pSrc, out string pRet, out PathType pType)
		{
			pType = PathType.Path;
			pRet = null;
			foreach (string pPath in m_skinPaths)
			{
				if (GSystem.CompareStrings("r:", pPath, 2) == 0)
				{
					// For entry "r:Images" and source "buttons/ok.png" this builds
					// "GApp.Droid.Images.buttons.ok.png"; a missing resource moves on to the next
					// entry.
					string pRes = ConvertResourcePath(string.Format("{0}.{1}.{2}", GetResourcePath(), pPath.Substring(2), pSrc));
					var _assembly = typeof(MainPage).GetTypeInfo().Assembly;

					ManifestResourceInfo pInfo = _assembly.GetManifestResourceInfo(pRes);
					if (pInfo == null)
					{
						continue;
					}
					pRet = "r:" + pRes;
					return GResult.Ok;
				}
				if (GSystem.CompareStrings("d:", pPath, 2) == 0)
				{
					// Only a file that already exists counts, so d: entries cannot be used to name
					// new files.
					string src = string.Format("{0}/{1}/{2}", GetDataFolder(), pPath.Substring(2), pSrc);
					if (File.Exists(src))
					{
						pRet = src;
						return GResult.Ok;
					}
				}
			}
			return GResult.Fail;
		}

		public static GResult GetAbsolutePath(string pPath, out string pRet, bool write)
		{
			return GetAbsolutePath(pPath, out pRet, write, out int pSrcIdx, out int pDstIdx, out PathType type);
		}

		/// <summary>
		/// Prefixes are matched case-insensitively in this order. pSrcIdx and pDstIdx stay 0,
		/// except that the %auto% write branch may set pDstIdx, and type becomes Program only for
		/// results from the program lookup.
		/// </summary>
		public static GResult GetAbsolutePath(string pPath, out string pRet, bool write, out int pSrcIdx, out int pDstIdx, out PathType type)
		{
			GResult hr = GResult.Fail;
			pSrcIdx = 0;
			pDstIdx = 0;
			type = PathType.Path;
			if (pPath == null)
			{
				pRet = null;
				return GResult.Fail;
			}
			if (CompareStrings(GSystem.szProgram, pPath, GSystem.szProgram.Length) == 0)
			{
				hr = GetProgramPath(pPath.Substring(GSystem.szProgram.Length), out pRet);
				type = PathType.Program;
			}
			else if (CompareStrings(GSystem.szData, pPath, GSystem.szData.Length) == 0)
			{
				hr = GetDataPath(pPath.Substring(GSystem.szData.Length), out pRet, write);
			}
			else if (CompareStrings(GSystem.szCache, pPath, GSystem.szCache.Length) == 0)
			{
				// Same location as %data%, but no folder is created even when write is set.
				hr = GetDataPath(pPath.Substring(GSystem.szCache.Length), out pRet);
			}
			else if (CompareStrings(GSystem.szAuto, pPath, GSystem.szAuto.Length) == 0)
			{
				// The three-argument GetDataPath reports Fail, so write requests also end in the
				// program lookup below.
				if (write)
				{
					if (GetDataPath(pPath.Substring(GSystem.szAuto.Length), out pRet, out pDstIdx) == GResult.Ok)
					{
						if (FileExistsAbsolute(pRet))
						{
							return GResult.Ok;
						}
					}
				}
				hr = GetProgramPath(pPath.Substring(GSystem.szAuto.Length), out pRet);
				type = PathType.Program;
			}
			else if (CompareStrings(GSystem.szSkin, pPath, GSystem.szSkin.Length) == 0)
			{
				hr = GetSkinPath(pPath.Substring(GSystem.szSkin.Length), out pRet, out type);
			}
			else
			{
				// A path with no known prefix is treated as a skin-relative name.
				hr = GetSkinPath(pPath, out pRet, out type);
			}
			return hr;
		}
		public static void GDebug(string msg)
		{
		}

		/// <summary>
		/// Returns null when the path does not resolve or the resource stream is missing; the
		/// stream is disposed once decoding finishes.
		/// </summary>
		public static SKBitmap LoadBitmapResource(string path)
		{
			if (GetAbsolutePath(path, out string pFile, false) == GResult.Ok)
			{
				Stream stream;
				if (GSystem.CompareStrings("r:", pFile, 2) == 0)
				{
					stream = GetStreamFromResource(pFile.Substring(2));
				}
				else
				{
					stream = File.OpenRead(pFile);
				}
				if (stream != null)
				{
					using (stream)
					{
						return SKBitmap.Decode(stream);
					}
				}
			}
			return null;
		}

		public static Stream GetStreamFromResource(string resourceID)
		{
			var _assembly = typeof(MainPage).GetTypeInfo().Assembly;
			return _assembly.GetManifestResourceStream(resourceID);
		}

		/// <summary>
		/// Uses the same r: split as LoadBitmapResource, but hands the name or file path to
		/// Xamarin.Forms image sources.
		/// </summary>
		public static ImageSource LoadImageSourceResource(string path)
		{
			if (GetAbsolutePath(path, out string pFile, false) == GResult.Ok)
			{
				var _assembly = typeof(MainPage).GetTypeInfo().Assembly;
				if (GSystem.CompareStrings("r:", pFile, 2) == 0)
				{
					return ImageSource.FromResource(pFile.Substring(2), _assembly);
				}
				return ImageSource.FromFile(pFile);
			}
			return null;
		}

		/// <summary>
		/// Adds a separator only when pPath lacks a trailing slash; pPath must be non-empty, since
		/// its last character is read.
		/// </summary>
		public static string GetPathForFile(String pPath, String pFile)
		{
			if (pPath[pPath.Length - 1] == '/')
			{
				return String.Format("{0}{1}", pPath, pFile);
			}
			return String.Format("{0}/{1}", pPath, pFile);
		}
	}
}
