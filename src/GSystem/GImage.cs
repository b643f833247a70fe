/*
 * Wraps a SkiaSharp bitmap and releases it through Dispose or the finalizer. CreateFromFile loads
 * it with GSystem.LoadBitmapResource and returns GResult.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Debug = System.Diagnostics.Debug;


namespace GSystem
{
	public class GImage : IDisposable
	{
		public SKBitmap m_bitmap;
		
		public GImage(SKBitmap bitmap)
		{
			m_bitmap = bitmap;
		}

		~GImage ()
		{
			Dispose();
		}

		/// <summary>
		/// flags and pSize are not read; on Fail pRet is null.
		/// </summary>
		public static GResult CreateFromFile(string pPath, out GImage pRet, int flags=0, GSize pSize=null)
		{
			var bitmap = GSystem.LoadBitmapResource(pPath);
			if (bitmap is not null)
			{
				pRet = new GImage(bitmap);
				return GResult.Ok;
			}

			pRet = null;
			return GResult.Fail;
		}

		/// <summary>
		/// this will also delete native resource
		/// </summary>
		public void Dispose ()
		{
			// Clearing the field makes a repeat call, such as from the finalizer, skip the
			// release.
			if (m_bitmap is not null)
			{
				m_bitmap.Dispose();
				m_bitmap = null;
			}
		}

		public GSize GetSize ()
		{
			// Needs a bitmap that has not been disposed.
			return new GSize(m_bitmap.Width, m_bitmap.Height);	
		}
	}
}
